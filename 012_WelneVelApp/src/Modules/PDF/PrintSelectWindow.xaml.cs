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
        /// The caller reads this after the dialog closes; nothing here sets it.
        /// </summary>
        public bool IsCancel { get; set; }
        public PrintSelectWindow()
        {
            InitializeComponent();
        }
    }
}
