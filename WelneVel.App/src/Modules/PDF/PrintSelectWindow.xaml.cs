using System.Windows;
using System.Windows.Controls;

namespace WelneVel.App.Modules.PDF
{
    /// <summary>
    /// PrintSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrintSelectWindow : Window
    {
        /// <summary>
        /// The caller reads this after the dialog closes: true when it was closed without a
        /// choice. Otherwise the dialog result is true for high and false for low precision.
        /// </summary>
        public bool IsCancel { get; set; }
        public PrintSelectWindow()
        {
            InitializeComponent();
        }

        private void High_Click(object sender, RoutedEventArgs e) => DialogResult = true;

        private void Low_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) => IsCancel = DialogResult == null;
    }
}
