namespace WelneVel.DrawingBoard.Core.Model
{
    /// <summary>
    /// Kind of an item animation (AnimationModel.AnimationType).
    /// </summary>
    public enum AnimationType
    {
        Enter,
        Emphasis,
        Exit,
    }
}
