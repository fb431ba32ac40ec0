namespace WelneVel.App.Modules.Edit.Controls
{
    public enum ResizeDirectionType
    {
        /// <summary>
        /// Starts at 1, so the default value 0 names no handle.
        /// </summary>
        TopLeft = 1,    //左上角
        TopMiddle,      //顶部-中间
        TopRight,       //右上角
        LeftMiddle,     //左-中间
        RightMiddle,    //右-中间
        BottomLeft,     //左下角
        BottomMiddle,   //底部-中间
        BottomRight,    //右下角
    }
}
