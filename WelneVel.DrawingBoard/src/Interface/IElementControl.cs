namespace WelneVel.DrawingBoard.Interface
{
    /// <summary>
    /// Marks a control that can be the content of a board item (FileControlFactory.GetOldControl).
    /// </summary>
    public interface IElementControl
    {
    }
}
