namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// One entry of the category, format or sort filter lists: Id goes to the service, Name is
    /// shown.
    /// </summary>
    public class MyResourceType
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
