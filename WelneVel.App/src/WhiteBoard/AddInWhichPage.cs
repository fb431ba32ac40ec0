namespace WelneVel.App.WhiteBoard
{
    /// <summary>
    /// 增加黑板的位置类型
    /// </summary>
    public enum AddInWhichPage
    {
        /// <summary>
        /// 在当前黑板之后
        /// </summary>
        Current,
        /// <summary>
        /// 在当前黑板的后一块黑板之后
        /// </summary>
        Next,
        /// <summary>
        /// 在最后一块黑板之后
        /// </summary>
        Last
    }
}
