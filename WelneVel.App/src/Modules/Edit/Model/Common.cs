/*
 * Shared enums of the editor model, covering operation kinds, combinable track kinds, export
 * options and watermark corners. Also holds the contract by which an object reports the earlier
 * values of its changed properties.
 */
using System;
using WelneVel.App.Modules.Edit.Model.Effect;

namespace WelneVel.App.Modules.Edit.Model
{
    public enum OperateType
    {
        无 = 0,
        增加,
        删除,
        修改,
        分割,
        音视频分离,
        音乐自动填充,
        视频交换位置,
        音频上下拖动,
        调速
    }

    /// <summary>
    /// Each TrackType member sits in its own hex digit, so combinations OR cleanly; for example, 视频
    /// | 音频 gives 0x0110. Test membership with HasFlag or a bitwise AND.
    /// </summary>
    [Flags]
    public enum TrackType
    {
        无 = 0,
        特效 = 0x0001,
        视频 = 0x0010,
        音频 = 0x0100,
        音乐 = 0x1000
    }

    public enum ExportVideoType
    {
        MP4,
        AVI,
        WMV
    }

    /// <summary>
    /// Each non-default value equals its target height, so P720 casts to 720. 默认 is 0.
    /// </summary>
    public enum ExportSize
    {
        默认 = 0,
        P480 = 480,
        P720 = 720,
        P1080 = 1080
    }

    public enum WatermarkPosition
    {
        左上角 = 0,
        右上角,
        左下角,
        右下角
    }

    public enum PropertyChangedValueNotifyTriggerType : uint
    {
        Disable = 0,

        /// <summary>
        /// 只会累积执行被改变属性的通知，不会执行那些没改变属性的通知
        /// </summary>
        AccumulateChangedOnly = 1,

        /// <summary>
        /// 条件满足时会自动执行
        /// </summary>
        Automatic,

        /// <summary>
        /// 需调用PropertyChangedValueNotifyTriggerHelper.Run方法手动执行
        /// </summary>
        Manual
    }

    /// <summary>
    /// Implementers expose the earlier values in PreviousDataPropertyInfoDic and raise the event
    /// according to the trigger type.
    /// </summary>
    internal interface IPropertyChangedValueNotify<T>
    {
        event PropertyChangedValueNotifyHandler<T> PropertyChangedValueNotify;

        PropertyChangedValueNotifyTriggerType PropertyChangedValueNotifyTriggerType { get; set; }

        System.Collections.Generic.Dictionary<string, object> PreviousDataPropertyInfoDic { get; }
    }

    /// <summary>
    /// A handler receives the changed object together with a dictionary of earlier values keyed by
    /// string.
    /// </summary>
    public delegate void PropertyChangedValueNotifyHandler<T>(T data, System.Collections.Generic.Dictionary<string, object> oldPropertyInfoDic);
}
