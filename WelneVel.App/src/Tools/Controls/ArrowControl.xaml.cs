/*
 * Offers a command that switches the shared course into arrow editing mode and sets the system
 * cursor to match the chosen arrow type. The command parameter is parsed as an integer: 0 restores
 * the default cursor, 1 and 2 load an icon file from the application's base folder, and any other
 * value only stores the type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;
using System.IO;

namespace WelneVel.App.Tools.Controls
{
    /// <summary>
    /// ArrowControl.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ArrowControl : UserControl
    {
        public ArrowControl()
        {
            InitializeComponent();
            this.DataContext = this;
            this.Loaded += ArrowControl_Loaded;
        }

        private void ArrowControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public ICommand ArrowCommand
        {
            get
            {
                // A new command object is built on every read of the property. int.Parse throws on
                // a null or non-numeric parameter, and by then EditingModeType has already been
                // set to Arrow.
                return new DelegateCommand<string>((Hwnd) =>
                {
                    Course.Instance.EditingModeType = DrawingBoard.Core.PageManager.EditingModeType.Arrow;
                    Course.Instance.ArrowType = int.Parse(Hwnd);
                    switch (Course.Instance.ArrowType)
                    {
                        case 0:
                            SystemUtils.ResetSystemMouseStyle();
                            break;
                        case 1:
                            SystemUtils.SetSystemCursor(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "1.ico"));
                            break;
                        case 2:
                            SystemUtils.SetSystemCursor(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "2.ico"));
                            break;
                        default:
                            break;
                    }
                });
            }
        }
    }
}
