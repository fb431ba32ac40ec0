/*
 * Declares no members, so any hdkt JSON object deserializes to an empty instance.
 */
namespace WelneVel.App.Modules.User.Model.Platform
{
    public class Hdkt
    {
    }
}
