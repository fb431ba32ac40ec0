namespace WelneVel.DrawingBoard.Core.Model
{
    /// <summary>
    /// Kind of an item animation (AnimationModel.AnimationType); nothing in this version names a
    /// kind, so it holds none.
    /// </summary>
    public enum AnimationType
    {
    }
}
