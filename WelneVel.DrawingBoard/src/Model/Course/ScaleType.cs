namespace WelneVel.DrawingBoard.Model.Course
{
    /// <summary>
    /// How the board is zoomed (Course.ScaleType, with ScaleNum in percent); nothing in this
    /// version names a kind, so it holds none.
    /// </summary>
    public enum ScaleType
    {
    }
}
