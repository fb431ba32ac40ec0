namespace WelneVel.DrawingBoard.Interface
{
    /// <summary>
    /// Item content that plays media; the page change stops it.
    /// </summary>
    public interface IPlayStop
    {
        void StopAtPlayMode();
    }
}
