/*
 * Switches the shared course into eraser mode with a chosen erase type and handles a
 * slide-to-clear slider. Moving the slider to 70 or more raises IsClear on the tool view model
 * when IsDesk is set, otherwise on the course. Releasing the mouse then ends editing if the value
 * reached 70, and returns the slider to 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls
{
    /// <summary>
    /// EraserControl.xaml 的交互逻辑
    /// </summary>
    public sealed partial class EraserControl : UserControl
    {
        public EraserControl()
        {
            InitializeComponent();
            this.DataContext = this;
            this.Loaded += EraserControl_Loaded;
        }

        private void EraserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        public ICommand EraserCommand
        {
            get
            {
                // Enum.Parse accepts a member name or a numeric string and throws on null or an
                // unknown name; by then EditingModeType has already been set to Eraser.
                return new DelegateCommand<string>((Hwnd) =>
                    {
                        Course.Instance.EditingModeType = EditingModeType.Eraser;
                        Course.Instance.EraserType = (EraseType)Enum.Parse(typeof(EraseType), Hwnd);
                    });
            }
        }


        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                // Fires on every value change at or above 70, so IsClear can be set more than once
                // during a single drag.
                if (slider.Value >= 70)
                {
                    if(ToolViewModel.Instance.IsDesk)
                    {
                        ToolViewModel.Instance.IsClear = true;
                    }
                    else
                    {
                        Course.Instance.IsClear = true;
                    }
                }
            }
        }

        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                if (slider.Value >= 70)
                {
                    // Editing mode becomes None only when the slider is at 70 or above at release.
                    Course.Instance.EditingModeType = EditingModeType.None;
                }
                // Resetting to 0 raises ValueChanged again, but the value is below 70, so nothing
                // is set.
                slider.Value = 0;
            }
        }
    }
}
