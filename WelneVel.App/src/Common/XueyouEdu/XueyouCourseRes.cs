namespace WelneVel.App.Common.XueyouEdu
{
    /// <summary>
    /// One attachment of a course segment (XueyouCourseSegment.Attachments).
    /// </summary>
    public class XueyouCourseRes : IXueyouCourseRes
    {
        /// <summary>
        /// Every field is held as a string with no parsing here, including the size, the times and
        /// DeleteFlag.
        /// </summary>
        public string Id { get; set; }
        public string Title { get; set; }
        public string FileSize { get; set; }
        public string FileExt { get; set; }
        public string CreatorName { get; set; }
        public string FileType { get; set; }
        public string UserId { get; set; }
        public string AuthPath { get; set; }
        public string CreateTime { get; set; }
        public string DeleteFlag { get; set; }
        public string UpdateTime { get; set; }
        public string DownloadUrl { get; set; }
        public string ThumPath { get; set; }
    }
}
