using System.Collections.Generic;

namespace WelneVel.DrawingBoard.Core
{
    /// <summary>
    /// The items selected on one canvas.
    /// </summary>
    public class SelectionService
    {
        public List<DesignerItem> CurrentSelection { get; } = new List<DesignerItem>();

        /// <summary>
        /// Makes item the only selected item.
        /// </summary>
        public void SelectItem(DesignerItem item)
        {
            ClearSelection();
            if (item == null) return;
            item.IsSelected = true;
            CurrentSelection.Add(item);
        }

        public void ClearSelection()
        {
            foreach (var item in CurrentSelection)
            {
                item.IsSelected = false;
            }
            CurrentSelection.Clear();
        }
    }
}
