namespace WelneVel.DrawingBoard.Model.Course
{
    /// <summary>
    /// Where the shown page comes from; choosing a page by BoardIndex makes it Local.
    /// </summary>
    public enum CourseSlideType
    {
        Local,
    }
}
