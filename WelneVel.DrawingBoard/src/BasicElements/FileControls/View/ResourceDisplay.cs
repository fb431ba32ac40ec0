using System.Windows.Controls;
using System.Windows.Data;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// A file still being received or downloaded onto the board: its card with a progress bar
    /// bound to its FileModel's ProgressPercentage.
    /// </summary>
    public class ResourceDisplay : OtherSourceDisplay
    {
        public ResourceDisplay()
        {
            var progress = new ProgressBar { Height = 8, Maximum = 100, Margin = new System.Windows.Thickness(6) };
            progress.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, new Binding("ProgressPercentage"));
            Panel.Children.Add(progress);
        }
    }
}
