using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Model.FileControls;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.ViewModel
{
    /// <summary>
    /// DataContext of a FlashDisplayer; the whiteboard hands it the item's FileModel.
    /// </summary>
    public class FlashDisplayerViewModel : ObservableObject
    {
        private FileModel _fileModel;
        public FileModel FileModel
        {
            get { return _fileModel; }
            set
            {
                if (Equals(_fileModel, value)) return;
                _fileModel = value;
                Notify("FileModel");
            }
        }
    }
}
