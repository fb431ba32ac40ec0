/*
 * The export control's two visual states. 剪辑视频 is 0, so it is also the default value.
 */
namespace WelneVel.App.Modules.Edit.View
{
    public enum VisualState
    {
        剪辑视频 = 0,
        保存导出
    }
}
