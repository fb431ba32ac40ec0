/*
 * Transcoding screen states, numbered 0 to 3 in declaration order.
 */
namespace WelneVel.App.Modules.Transcoding
{
    public enum TranscodingState
    {
        配置界面 = 0,
        转换中,
        转换失败,
        转换成功,
    }
}
