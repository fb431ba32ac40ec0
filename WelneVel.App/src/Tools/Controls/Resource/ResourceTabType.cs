/*
 * Resource tabs, numbered 0 to 2 in declaration order.
 */
namespace WelneVel.App.Tools.Controls.Resource
{
    public enum ResourceTabType
    {
        MyResource = 0,
        QualityResource,
        CloudResource
    }
}
