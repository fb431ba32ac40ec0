namespace WelneVel.App.Tools
{
    /// <summary>
    /// Pen state shown on the toolbar, stored as int in ToolViewModel.PenStatus: 0 is also the
    /// value it is reset to, and 1 makes the low-power indicator blink.
    /// </summary>
    public enum PenStatus
    {
        NotConnected = 0,
        Low = 1,
        Working = 2
    }
}
