/*
 * Code-behind for the title bar, which only loads the control's XAML.
 */
using System.Windows.Controls;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// 窗口顶部标题栏
    /// </summary>
    public partial class TopToolControl : UserControl
    {
        public TopToolControl()
        {
            InitializeComponent();
        }
    }
}
