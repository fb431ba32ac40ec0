using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WelneVel.CommonUtils.PopWindow
{
    /// <summary>
    /// Kind of a short message.
    /// </summary>
    public enum EMessageType
    {
        MessageTypeInformation,
    }

    /// <summary>
    /// A small message window that closes itself after a few seconds.
    /// </summary>
    public class MessageWindowAutoHide : Window
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public MessageWindowAutoHide(string message, EMessageType type = EMessageType.MessageTypeInformation)
        {
            Title = "提示";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            Content = new TextBlock { Text = message, Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
            _timer.Tick += (s, e) => Close();
            Loaded += (s, e) => _timer.Start();
            Closed += (s, e) => _timer.Stop();
        }
    }
}
