namespace ObriRex
{
    /// <summary>
    /// The explicit values tie each member to its BTDATA_TYPE code, so they must not be renumbered.
    /// </summary>
    public enum DotType
    {
        PEN_DOWN = 0, //BTDATA_TYPE
        PEN_MOVE = 1, //BTDATA_TYPE
        PEN_UP = 2, //BTDATA_TYPE
        PEN_HOVER = 3 //BTDATA_TYPE
    }
}
