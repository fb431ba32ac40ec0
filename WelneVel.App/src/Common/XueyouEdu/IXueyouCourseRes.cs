/*
 * Describes a course resource record in which every field, sizes and times included, is a settable
 * string. Callers must parse values such as FileSize or CreateTime themselves.
 */
using System.Security.Cryptography.X509Certificates;

namespace WelneVel.App.Common.XueyouEdu
{
    public interface IXueyouCourseRes
    {
        string Id { get; set; }
        string Title { get; set; }
        string FileSize { get; set; }
        string FileExt { get; set; }
        string CreatorName { get; set; }
        string FileType { get; set; }
        string UserId { get; set; }
        string AuthPath { get; set; }
        string CreateTime { get; set; }
        string DeleteFlag { get; set; }
        string UpdateTime { get; set; }
        string DownloadUrl { get; set; }
        string ThumPath { get; set; }
    }
}
