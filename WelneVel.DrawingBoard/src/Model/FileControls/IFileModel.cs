namespace WelneVel.DrawingBoard.Model.FileControls
{
    /// <summary>
    /// Data behind a file viewer; saving falls back to SourceName when the viewer has no resource name.
    /// </summary>
    public interface IFileModel
    {
        string SourceName { get; set; }
    }
}
