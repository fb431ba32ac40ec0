namespace WelneVel.DrawingBoard.Interface
{
    /// <summary>
    /// Item content that holds media or a browser and frees it when its item is deleted or its page cleared.
    /// </summary>
    public interface IDeleteRelease
    {
        void ReleaseObject();
    }
}
