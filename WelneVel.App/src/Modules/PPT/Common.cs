/*
 * Slideshow commands and presentation host kinds. PPTType.NONE is -1, so default(PPTType) is
 * OFFICE, not NONE.
 */
using System.Security;

namespace WelneVel.App.Modules.PPT
{
    public enum PPTCmd
    {
        None,
        TurnNext,
        TurnPrevious,
        ExitPlay,
        TurnMouse,
        TurnPen,
        TurnEraser,
        OpenColorSelector,
        Minimize,
        Maximize
    }

    public enum PPTType
    {
        NONE = -1,
        OFFICE = 0,
        WPS = 1,
        WPS5 = 2
    }
}
