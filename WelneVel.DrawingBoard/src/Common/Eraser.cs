namespace WelneVel.DrawingBoard.Common
{
    /// <summary>
    /// One eraser choice: its number and picture.
    /// </summary>
    public class Eraser
    {
        public int Id { get; set; }

        public string ImagePath { get; set; }
    }
}
