/*
 * Code-behind for a panel user control, whose constructor only loads the layout declared in its
 * XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelneVel.App.Modules.Edit.Controls
{
    /// <summary>
    /// VideoChartletPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoChartletPanelControl : UserControl
    {
        public VideoChartletPanelControl()
        {
            InitializeComponent();
        }
    }
}
