namespace WelneVel.App.Controls.Drawing
{
    /// <summary>
    /// The ink canvas of the toolbar window (ToolWindow.xaml names it MultiInkCanvasEx); it is the
    /// board's MultiInkCanvas.
    /// </summary>
    public class MultiInkCanvasEx : MultiInkCanvas
    {
    }
}
