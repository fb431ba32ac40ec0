using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Interop;
using WelneVel.App.WhiteBoard;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Controls;

namespace WelneVel.App.Tools
{
    /// <summary>
    /// This holds the screenshot selection rectangle. Setting a position or size raises change
    /// notification only when the value actually changes.
    /// </summary>
    public class ScreenShotModel : ObservableObject
    {
        /// <summary>
        /// These are read at each set, so changing them affects only later assignments.
        /// </summary>
        public int MINHEIGHT = 64;
        public int MINWIDTH = 64;

        private Double _shotTop;
        private Double _shotLeft;
        private Double _shotHeight;
        private Double _shotWidth;
        private System.Drawing.Bitmap _currentBitmap;

        public Double ShotTop
        {
            get
            {
                return _shotTop;
            }
            set
            {
                if (value != _shotTop)
                {
                    _shotTop = value;
                    Notify("ShotTop");
                }
            }
        }

        public Double ShotLeft
        {
            get
            {
                return _shotLeft;
            }
            set
            {
                if (value != _shotLeft)
                {
                    _shotLeft = value;
                    Notify("ShotLeft");
                }

            }
        }

        public Double ShotHeight
        {
            get
            {
                return _shotHeight;
            }
            set
            {
                if (value != _shotHeight)
                {
                    // The equality check compares the raw value, not the clamped one. Setting 10
                    // stores 64, and setting 10 again stores 64 and notifies again.
                    _shotHeight = Math.Max(MINHEIGHT, value);
                    Notify("ShotHeight");
                }
            }
        }

        public Double ShotWidth
        {
            get
            {
                return _shotWidth;
            }
            set
            {
                if (value != _shotWidth)
                {
                    _shotWidth = Math.Max(MINWIDTH, value);
                    Notify("ShotWidth");
                }
            }
        }
        public System.Drawing.Bitmap CurrentBitmap
        {
            get
            {
                return _currentBitmap;
            }
            set
            {
                // This raises no change notification, so bindings to CurrentBitmap are not
                // updated.
                _currentBitmap = value;
            }
        }
    }
}
