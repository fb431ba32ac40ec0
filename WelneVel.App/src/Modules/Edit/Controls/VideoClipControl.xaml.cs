/*
 * Code-behind for a clip user control; its constructor just loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelneVel.App.Modules.Edit.Controls
{
    /// <summary>
    /// VideoClipControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoClipControl : UserControl
    {
        public VideoClipControl()
        {
            InitializeComponent();
        }
    }
}
