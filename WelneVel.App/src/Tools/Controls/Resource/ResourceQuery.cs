/*
 * Carries one page request for the resource lists. The user fields come from UserQuery, and
 * MyResourceManager.QueryList copies these filters and paging values into the JSON it posts.
 */
using WelneVel.App.Modules.User;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// A user's request for one page of a chapter's resources, filtered and sorted.
    /// </summary>
    public class ResourceQuery : UserQuery
    {
        public ResourceQuery(string userId, string sessionId, string platformCode, string loginPlatformCode)
            : base(userId, sessionId, platformCode, loginPlatformCode)
        {
        }

        /// <summary>
        /// The setters are private, so a query is filled only by CreateMyResourceQuery and stays
        /// fixed afterwards.
        /// </summary>
        public string ChapterId { get; private set; }

        public string ClassificationId { get; private set; }

        public string ResType { get; private set; }

        public string Keyword { get; private set; }

        public string OrderBy { get; private set; }

        /// <summary>Page number, from 1.</summary>
        public int PageIndex { get; private set; }

        /// <summary>
        /// Sent as numPerPage, with PageIndex sent as curPage.
        /// </summary>
        public int PageSize { get; private set; }

        /// <summary>
        /// The arguments map one to one onto the properties; none is checked or defaulted.
        /// </summary>
        public static ResourceQuery CreateMyResourceQuery(string userId, string sessionId, string platformCode, string loginPlatformCode,
            string chapterId, string classificationId, string resType, string keyword, string orderBy, int pageIndex, int pageSize)
        {
            // An object initializer inside the class may use the private setters.
            return new ResourceQuery(userId, sessionId, platformCode, loginPlatformCode)
            {
                ChapterId = chapterId,
                ClassificationId = classificationId,
                ResType = resType,
                Keyword = keyword,
                OrderBy = orderBy,
                PageIndex = pageIndex,
                PageSize = pageSize
            };
        }
    }
}
