/*
 * Code-behind for the volume control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace WelneVel.App.Modules.Edit.View {
    /// <summary>
    /// VolumeControl.xaml 的交互逻辑
    /// </summary>
    public partial class VolumeControl : UserControl {
        public VolumeControl() {
            this.InitializeComponent();
        }
    }
}
