using System;

namespace WelneVel.App.Modules.Edit.Model {
    /// <summary>
    /// 标记属性或模型为不可绑定通知
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, Inherited = false)]
    public class DoNotValueNotifyAttribute : Attribute {

    }
}
