namespace WelneVel.DrawingBoard.Model.Course
{
    /// <summary>
    /// How the board is zoomed (Course.ScaleType, with ScaleNum in percent).
    /// </summary>
    public enum ScaleType
    {
        None,
        ZoomIn,
        ZoomOut,
    }
}
