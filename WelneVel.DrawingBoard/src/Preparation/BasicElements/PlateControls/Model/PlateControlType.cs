namespace Preparation.BasicElements.PlateControls.Model
{
    /// <summary>
    /// 桌面控件类型
    /// </summary>
    public enum PlateControlType
    {
        /// <summary>
        /// 标题栏
        /// </summary>
        Title,
        /// <summary>
        /// 副标题栏
        /// </summary>
        SubTitle,
        /// <summary>
        /// Content, image and movie elements follow the title kinds in this enum.
        /// </summary>
        Content,
        Image,
        Movie,
    }
}
