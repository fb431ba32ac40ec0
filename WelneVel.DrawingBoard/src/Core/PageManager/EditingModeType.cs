namespace WelneVel.DrawingBoard.Core.PageManager
{
    /// <summary>
    /// What a press on the board does: select or move items, write ink, erase, draw a shape, point.
    /// </summary>
    public enum EditingModeType
    {
        Select,
        None,
        HandleMode,
        MouseEditing,
        PenEditing,
        EraserEditing,
        Eraser,
        Ink,
        Erase,
        Draw,
        Arrow,
        Sys,
    }
}
