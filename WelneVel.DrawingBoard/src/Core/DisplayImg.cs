namespace WelneVel.DrawingBoard.Core
{
    /// <summary>
    /// A picture to put on the board: its file path and the name shown as the item title.
    /// </summary>
    public class DisplayImg
    {
        public string Path { get; set; }

        public string Name { get; set; }
    }
}
