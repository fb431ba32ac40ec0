using System.Windows;
using System.Windows.Input;

namespace WelneVel.App.Controls
{
    /// <summary>
    /// 对话框窗口基类：无边框、居中于所有者，按住左键可拖动。
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove only works while the left button is held, so it is called only when that
            // button is pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
