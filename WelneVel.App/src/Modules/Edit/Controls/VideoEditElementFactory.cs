/*
 * Turns an effect model into a WPF control for a canvas. A static constructor reads a shared style
 * from the application resources once. CreateElement then picks by effect type: for chartlets it
 * builds a styled button whose position, size and tag are bound two-way to the model. Other types,
 * or a null model, yield null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.App.Modules.Edit.Model.Effect;

namespace WelneVel.App.Modules.Edit.Controls
{
    public static class VideoEditElementFactory
    {
        private static readonly Style markupElementStyle;
        private static readonly Style chartletElementStyle;
        private static readonly Style characterElementStyle;
        static VideoEditElementFactory()
        {
            // Runs once, on first use of the class, so Application.Current must already exist; a
            // missing key or a resource that is not a Style leaves the style null.
            chartletElementStyle = Application.Current.Resources["chartletElementStyle"] as Style;
        }

        public static ContentControl CreateElement(CutEffectModel effectBaseModel)
        {
            ContentControl effectControl = null;
            if (effectBaseModel == null)
            {
                return effectControl;
            }
            switch (effectBaseModel.EffectType)
            {
                case EffectType.Chartlet:
                    // The model becomes the DataContext, so every binding path below is resolved
                    // against it.
                    Button button = new Button
                    {
                        DataContext = effectBaseModel,
                        Style = chartletElementStyle
                    };
                    // Canvas.Left and Canvas.Top only take effect once the button sits inside a
                    // Canvas; two-way mode writes moves back to LeftInCanvas and TopInCanvas.
                    button.SetBinding(Canvas.LeftProperty, new Binding
                    {
                        Path = new PropertyPath("LeftInCanvas"),
                        Mode = BindingMode.TwoWay
                    });
                    button.SetBinding(Canvas.TopProperty, new Binding
                    {
                        Path = new PropertyPath("TopInCanvas"),
                        Mode = BindingMode.TwoWay
                    });
                    // Two-way size bindings keep the button's size and the model's Width and
                    // Height in step.
                    button.SetBinding(Button.WidthProperty, new Binding
                    {
                        Path = new PropertyPath("Width"),
                        Mode = BindingMode.TwoWay
                    });
                    button.SetBinding(Button.HeightProperty, new Binding
                    {
                        Path = new PropertyPath("Height"),
                        Mode = BindingMode.TwoWay
                    });
                    button.SetBinding(Button.TagProperty, new Binding
                    {
                        Path = new PropertyPath("Tag"),
                        Mode = BindingMode.TwoWay
                    });
                    effectControl = button;
                    break;
                case EffectType.Markup:
                    break;
                case EffectType.Character:
                    break;
            }
            return effectControl;
        }
    }
}
