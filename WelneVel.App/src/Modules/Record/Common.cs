/*
 * Covers the visual states, capture area, sound source and lifecycle of recording.
 */
namespace WelneVel.App.Modules.Record
{
    public enum VisualState
    {
        配置,
        倒计时,
        录制中,
        隐藏,
    }

    public enum AreaType
    {
        全屏,
        主屏,
        自定义
    }

    public enum VoiceType
    {
        不录制声音 = 0,
        麦克风 = 1,
        电脑 = 2,
        /// <summary>
        /// The values combine like bits: 电脑麦克风 (3) equals 麦克风 (1) | 电脑 (2).
        /// </summary>
        电脑麦克风 = 3
    }

    public enum RecordState
    {
        Initialized,
        Recording,
        Paused,
        Stopped
    }
}
