namespace WelneVel.DrawingBoard.Core.PageManager
{
    /// <summary>
    /// Eraser kind. The toolbar passes "0" and "1" (Enum.Parse by number): 0 erases the area under
    /// the eraser, 1 whole strokes.
    /// </summary>
    public enum EraseType
    {
        Eraser = 0,
        Stroke = 1,
        Smear = 2,
    }
}
