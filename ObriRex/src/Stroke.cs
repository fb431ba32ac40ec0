using System.Collections.Generic;

namespace ObriRex
{
    /// <summary>
    /// The dots of one stroke, pen down to pen up, in order.
    /// </summary>
    public class Stroke : List<Dot>
    {
    }
}
