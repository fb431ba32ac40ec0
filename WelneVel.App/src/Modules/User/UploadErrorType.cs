/*
 * Upload failure reasons, numbered from 0 in declaration order.
 */
namespace WelneVel.App.Modules.User
{
    public enum UploadErrorType
    {
        未获取到云盘空间 = 0,
        云盘剩余空间不足,
        返回错误状态,
    }
}
