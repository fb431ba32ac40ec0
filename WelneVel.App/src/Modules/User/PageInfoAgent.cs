/*
 * Holder for the two paging counts that list replies return; it holds no logic.
 */
namespace WelneVel.App.Modules.User
{
    /// <summary>
    /// 分页信息（接口返回的 pageInfo）
    /// </summary>
    public class PageInfoAgent
    {
        public int TotalPage { get; set; }

        public int RecordCount { get; set; }
    }
}
