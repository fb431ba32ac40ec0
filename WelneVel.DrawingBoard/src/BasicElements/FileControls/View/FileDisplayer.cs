using System.Windows.Controls;
using WelneVel.DrawingBoard.BasicElements.FileControls.FileInterface;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Interface;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// What the file viewers share: the item they sit in and the name of their file in the
    /// course's Resources folder.
    /// </summary>
    public abstract class FileDisplayer : UserControl, IFileControl, IResource, IElementControl
    {
        public DesignerItem ParentItem { get; set; }

        public string ResourceName { get; set; }
    }
}
