using System.Windows;
using System.Windows.Controls;

namespace WelneVel.CommonUtils.PopWindow
{
    /// <summary>
    /// Buttons a confirm window shows.
    /// </summary>
    public enum ConfirmMessageType
    {
        ok
    }

    /// <summary>
    /// Small modal window with a message and a button that closes it.
    /// </summary>
    public class ConfirmPopWindow : Window
    {
        public ConfirmPopWindow(ConfirmMessageType messageType, string message, string okText)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            var okButton = new Button { Content = okText, MinWidth = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Center, IsDefault = true };
            okButton.Click += (s, e) => DialogResult = true;
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = message, Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            panel.Children.Add(okButton);
            Content = panel;
        }
    }
}
