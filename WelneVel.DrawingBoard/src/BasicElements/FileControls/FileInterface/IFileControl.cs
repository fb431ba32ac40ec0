using WelneVel.DrawingBoard.Core;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.FileInterface
{
    /// <summary>
    /// 文件控件接口
    /// </summary>
    public interface IFileControl
    {
        /// <summary>
        /// 父控件，DesignerItem
        /// </summary>
        DesignerItem ParentItem { get; set; }
    }
}
