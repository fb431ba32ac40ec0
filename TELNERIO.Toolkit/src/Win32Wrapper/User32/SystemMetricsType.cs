/*
 * Names a subset of system-metric indices with explicit values, so members are not numbered by
 * position and gaps such as 4 to 10 have no member.
 */
namespace TELNERIO.Toolkit.Win32Wrapper.User32
{
    public enum SystemMetricsType
    {
        SM_CXSCREEN = 0,
        SM_CYSCREEN = 1,
        SM_CXVSCROLL = 2,
        SM_CYHSCROLL = 3,
        /// <summary>
        /// Values jump from 3 to 11 here, so casting an integer in between yields an unnamed value.
        /// </summary>
        SM_CXICON = 11,
        SM_CYICON = 12,
        SM_CXCURSOR = 13,
        SM_CYCURSOR = 14,
        SM_CXFULLSCREEN = 16,
        SM_CYFULLSCREEN = 17,
        SM_MOUSEPRESENT = 19,
        SM_CXMIN = 28,
        SM_CYMIN = 29,
        SM_CXDOUBLECLK = 36,
        SM_CYDOUBLECLK = 37,
        SM_CXICONSPACING = 38,
        SM_CYICONSPACING = 39,
        SM_CMOUSEBUTTONS = 43,
    }
}
