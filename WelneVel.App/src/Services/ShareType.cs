/*
 * Sharing mode and sharing scope. ShareRegionStyle skips 4, and its default of 0 names no member.
 */
using WelneVel.App.Services;

namespace WelneVel.App.Services
{

    public enum ShareType
    {
        MyResource,
        Share
    }

    public enum ShareRegionStyle
    {
        School = 1,
        Region = 2,
        AllPerson = 3,
        All = 5
    }

}
