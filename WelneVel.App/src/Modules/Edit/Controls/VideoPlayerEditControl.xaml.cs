/*
 * Code-behind for the video player edit control; its constructor only builds the XAML-defined
 * content through InitializeComponent.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WelneVel.App.Modules.Edit.Controls
{
    /// <summary>
    /// VideoPlayerEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoPlayerEditControl 
    {
        public VideoPlayerEditControl()
        {
            InitializeComponent();
        }
    }
}
