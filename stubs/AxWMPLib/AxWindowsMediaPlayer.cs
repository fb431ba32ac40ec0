// Stand-in for the Windows Media Player ActiveX control (AxWMPLib.AxWindowsMediaPlayer and the WMPLib types it
// hands out), which needs Windows. A plain WinForms control that plays nothing: it keeps the URL, position and
// play state that its caller sets and reads, and raises PlayStateChange when the state changes.
namespace AxWMPLib
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using WMPLib;

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;

        public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class AxWindowsMediaPlayer : Control, ISupportInitialize, IWMPSettings, IWMPControls
    {
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public string URL { get; set; }
        public WMPPlayState playState { get; private set; }
        public IWMPSettings settings => this;
        public IWMPControls Ctlcontrols => this;

        bool IWMPSettings.autoStart { get; set; }
        double IWMPControls.currentPosition { get; set; }

        void IWMPControls.play() => SetState(WMPPlayState.wmppsPlaying);
        void IWMPControls.pause() => SetState(WMPPlayState.wmppsPaused);

        void IWMPControls.stop()
        {
            ((IWMPControls)this).currentPosition = 0;
            SetState(WMPPlayState.wmppsStopped);
        }

        public void BeginInit() { }
        public void EndInit() { }

        private void SetState(WMPPlayState state)
        {
            playState = state;
            PlayStateChange?.Invoke(this, new _WMPOCXEvents_PlayStateChangeEvent((int)state));
        }
    }
}

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
    }

    public interface IWMPSettings
    {
        bool autoStart { get; set; }
    }

    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }
}
