/*
 * A request outcome with a covariant T, so a derived payload can pass as its base type.
 */
namespace WelneVel.App.Common
{
    public enum EventType
    {
        存在多个学校
    }

    public interface IRequestResult<out T>
    {
        bool Success { get; }
        string Result { get; }
        string Description { get; }
        T Data { get; }
    }
}
