namespace WelneVel.Transports.Utility
{
    /// <summary>
    /// Pointer style of the arrow tool; the values are the ones ArrowControl stores in Course.ArrowType.
    /// </summary>
    public enum ArrowType
    {
        None = 0,
        Arrow = 1,
        Hand = 2,
    }
}
