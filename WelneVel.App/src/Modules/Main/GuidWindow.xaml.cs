/*
 * Code-behind for a window with no logic of its own; it only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Transitions;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// GuidWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuidWindow : Window
    {
        public GuidWindow()
        {
            InitializeComponent();
        }
    }
}
