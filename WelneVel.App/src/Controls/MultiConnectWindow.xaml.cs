using System.Windows;

namespace WelneVel.App.Controls
{
    /// <summary>
    /// 提示智能笔同时被多个程序连接（PenManager.IsMultiConnected）。
    /// </summary>
    public partial class MultiConnectWindow : BaseWindow
    {
        public MultiConnectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only closes the window; nothing is reported back to the opener.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
