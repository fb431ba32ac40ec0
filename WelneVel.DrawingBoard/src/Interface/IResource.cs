namespace WelneVel.DrawingBoard.Interface
{
    /// <summary>
    /// Item content backed by a file in the course's Resources folder; ResourceName is that file's
    /// name, saved as the item's Content attribute.
    /// </summary>
    public interface IResource
    {
        string ResourceName { get; set; }
    }
}
