namespace WelneVel.DrawingBoard.Core
{
    /// <summary>
    /// Where an item's picture came from; the whiteboard sizes and rotates Problem, Answer,
    /// FlipImage and Solution pictures to fill the view, and Article pages take the full view.
    /// </summary>
    public enum SourceCategory
    {
        Unknown,
        Image,
        Article,
        Problem,
        Answer,
        Solution,
        FlipImage,
    }
}
