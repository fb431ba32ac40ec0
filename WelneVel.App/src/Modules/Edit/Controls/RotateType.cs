namespace WelneVel.App.Modules.Edit.Controls
{
    /// <summary>
    /// Starts at 1; the default value 0 names no rotation.
    /// </summary>
    public enum RotateType
    {
        /// <summary>
        /// 顺时针旋转90度
        /// </summary>
        ClockwiseSpin90Degree = 1,
        /// <summary>
        /// 顺时针旋转180度
        /// </summary>
        ClockwiseSpin180Degree,
    }
}
