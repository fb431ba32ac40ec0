/*
 * Changing AreaType recomputes the capture rectangle before notifying, while VoiceType and the
 * rectangle properties are plain settable values.
 */
using System.ComponentModel;
using System.Windows;

namespace WelneVel.App.Modules.Record.Model
{
    /// <summary>
    /// What to record: the area (in WPF units), the sound sources and the window to capture
    /// (0 the desktop, -1 a screen region). Choosing 全屏 or 主屏 sets the area to the virtual
    /// or primary screen; 自定义 takes the area picked on ScreenShotWindow.
    /// </summary>
    public class RecorderModel : INotifyPropertyChanged
    {
        private AreaType areaType;
        private VoiceType voiceType = VoiceType.电脑麦克风;

        public RecorderModel()
        {
            // Sets the rectangle for the default AreaType at once, so a new model already holds a
            // screen area.
            SetScreenArea();
        }

        public AreaType AreaType
        {
            get => areaType;
            set
            {
                if (areaType == value)
                {
                    return;
                }
                areaType = value;
                // The area is set before the change event, so listeners read the new rectangle.
                SetScreenArea();
                OnPropertyChanged(nameof(AreaType));
            }
        }

        public VoiceType VoiceType
        {
            get => voiceType;
            set
            {
                if (voiceType == value)
                {
                    return;
                }
                voiceType = value;
                OnPropertyChanged(nameof(VoiceType));
            }
        }

        /// <summary>
        /// The handle and area are set by callers, and setting them raises no change notification.
        /// </summary>
        public int RecordHwnd { get; set; }
        public double RecordLeft { get; set; }
        public double RecordTop { get; set; }
        public double RecordWidth { get; set; }
        public double RecordHeight { get; set; }

        private void SetScreenArea()
        {
            // Any other area type, such as 自定义, leaves the rectangle as it was last set.
            if (areaType == AreaType.全屏)
            {
                // The virtual screen spans every monitor, and its left and top are negative when a
                // monitor lies left of or above the primary one.
                RecordLeft = SystemParameters.VirtualScreenLeft;
                RecordTop = SystemParameters.VirtualScreenTop;
                RecordWidth = SystemParameters.VirtualScreenWidth;
                RecordHeight = SystemParameters.VirtualScreenHeight;
            }
            else if (areaType == AreaType.主屏)
            {
                // The primary screen starts at 0,0 in WPF units.
                RecordLeft = 0;
                RecordTop = 0;
                RecordWidth = SystemParameters.PrimaryScreenWidth;
                RecordHeight = SystemParameters.PrimaryScreenHeight;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
