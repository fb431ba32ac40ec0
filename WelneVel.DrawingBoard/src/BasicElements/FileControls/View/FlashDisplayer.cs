using WelneVel.DrawingBoard.BasicElements.FileControls.ViewModel;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// Shows a Flash (.swf) file through the browser's plug-in; its DataContext is a
    /// FlashDisplayerViewModel.
    /// </summary>
    public class FlashDisplayer : BroswerDisplay
    {
        public FlashDisplayer() : base(null)
        {
            DataContext = new FlashDisplayerViewModel();
        }

        public string MediaSource
        {
            get { return Address; }
            set { Address = value; }
        }

        /// <summary>
        /// Marks the Flash item's file as no longer selected.
        /// </summary>
        public void UnSelected()
        {
            var model = (DataContext as FlashDisplayerViewModel)?.FileModel;
            if (model != null) model.IsSelected = false;
        }
    }
}
