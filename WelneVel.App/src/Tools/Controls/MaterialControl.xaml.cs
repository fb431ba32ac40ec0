/*
 * A template selector shows an "add" template for an empty string and an element template for any
 * other string. The control creates its view model and makes it the data context. It then
 * subscribes the view model's capture handler to a named global event. Releasing the left button
 * over a border fires another global event with that border's data context as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls
{
    internal sealed class MaterialTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _addTemplate;

        public DataTemplate AddTemplate
        {
            get { return _addTemplate; }
            set { _addTemplate = value; }
        }

        private DataTemplate _elementTemplate;

        public DataTemplate ElementTemplate
        {
            get { return _elementTemplate; }
            set { _elementTemplate = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only string items in a FrameworkElement container get a template; anything else
            // returns null.
            if (container is FrameworkElement && item is string)
            {
                // The empty string is the placeholder that MaterialViewModel puts first in every
                // category's Pics, so it gets the add template.
                if (string.IsNullOrEmpty(item as string))
                {
                    return AddTemplate;
                }
                else
                {
                    return ElementTemplate;
                }
            }

            return null;
        }
    }
    /// <summary>
    /// Interaction logic for MaterialControl.xaml
    /// </summary>
    public partial class MaterialControl : UserControl
    {
        public MaterialViewModel ViewModel;

        public MaterialControl()
        {
            InitializeComponent();
            ViewModel = new MaterialViewModel(this);
            this.DataContext = ViewModel;

            // The event's string is a file path, which AddCaptureMaterial copies into the category
            // at index 8.
            GlobalEvent.On<string>("添加高拍仪素材", ViewModel.AddCaptureMaterial);
        }

        private void bd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The border's data context is one entry of a category's Pics, and its string form is
            // what gets sent.
            string str = (sender as Border).DataContext.ToString();
            GlobalEvent.FireEvent<string>("添加资源到白板", str);
        }
    }
}
