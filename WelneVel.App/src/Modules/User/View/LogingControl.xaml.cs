/*
 * Login screens, running from 登录界面 at 0 through 学校选择界面 at 3.
 */
namespace WelneVel.App.Modules.User.View
{
    public enum LoginState
    {
        登录界面 = 0,
        登录中,
        平台选择界面,
        学校选择界面
    }
}
