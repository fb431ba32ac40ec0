namespace WelneVel.DrawingBoard.Model.FileControls
{
    public partial class FileModel
    {
        /// <summary>
        /// True while a transfer is under way: some progress reported and not yet 100. A model
        /// that never reported progress (0) is not downloading.
        /// </summary>
        public bool IsDownloading
        {
            get { return ProgressPercentage > 0 && ProgressPercentage < 100; }
        }
    }
}
