/*
 * Holds the drawing-tool state that views bind to. One instance, reached through Instance, carries
 * the chosen tool type, board index, stroke collections and display flags, and most of its setters
 * call Notify when a value changes. The pen status also drives a half-second DispatcherTimer that
 * toggles IsLowPowerFlick while the status is 1. Dispose tears down the course and this instance,
 * and the next read of Instance builds a fresh one from the current Course.Instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Ink;
using System.Windows.Threading;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools
{
    public class ToolViewModel : ObservableObject
    {
        private Course _courseInstance;
        private ObservableCollection<StrokeCollection> _strokeList = new ObservableCollection<StrokeCollection>();
        private GlobalConstantCU.ToolType _type = GlobalConstantCU.ToolType.Curve;
        private int _boardIndex;
        private bool _isDesk = true;
        private bool _isClear;
        private bool _isDrawing;
        private bool _isHide;
        private string _drawImgPath = "/WelneVel.App;component/Images/Tools/default.png";
        private bool _isLeft;
        private string _maskText;
        private int _penStatus;

        /// <summary>
        /// Seeds StrokeList with one empty StrokeCollection and moves BoardIndex from its default 0
        /// to 1, so a new instance starts with a single stroke set and raises a BoardIndex
        /// notification.
        /// </summary>
        public ToolViewModel()
        {
            CourseInstance = Course.Instance;

            StrokeList.Add(new StrokeCollection());
            BoardIndex = 1;
        }

        /// <summary>
        /// This is created when the type is first used, so the constructor reads Course.Instance at
        /// that moment.
        /// </summary>
        private static ToolViewModel _instance = new ToolViewModel();

        public static ToolViewModel Instance
        {
            // Builds a new instance when the field is null, as it is after Dispose.
            get { return _instance ?? (_instance = new ToolViewModel()); }
            set
            {
                if (_instance != value)
                {
                    _instance = value;
                }
            }
        }

        /// <summary> 
        /// 释放
        /// </summary> 
        public static void Dispose()
        {
            Course.Instance.Clear();
            Course.Instance = null;

            Instance.StrokeList.Clear();
            Instance.CourseInstance = null;
            // Setting PenStatus to 0 stops and drops any flicker timer, so no tick keeps running
            // against the discarded object. It has to happen before Instance is set to null,
            // because any later read of Instance would build a new object instead.
            Instance.PenStatus = 0;
            Instance = null;
        }

        /// <summary>
        /// This setter calls no Notify, so bound views are not told when the course reference is
        /// replaced.
        /// </summary>
        public Course CourseInstance
        {
            get { return _courseInstance; }
            set
            {
                if (_courseInstance != value)
                {
                    _courseInstance = value;
                }
            }
        }

        /// <summary>
        /// Replacing the whole collection raises no notification. Views only learn of adds and
        /// removes inside the current collection, which ObservableCollection reports on its own.
        /// </summary>
        public ObservableCollection<StrokeCollection> StrokeList
        {
            get { return _strokeList; }
            set
            {
                if (_strokeList != value)
                {
                    _strokeList = value;
                }
            }
        }

        public int BoardIndex
        {
            get { return _boardIndex; }
            set
            {
                if (value == _boardIndex) return;
                _boardIndex = value;
                Notify("BoardIndex");
            }
        }

        public GlobalConstantCU.ToolType Type
        {
            get { return _type; }
            set
            {
                if (_type == value) return;
                _type = value;
                Notify("Type");
            }
        }

        public bool IsClear
        {
            get { return _isClear; }
            set
            {
                if (_isClear == value) return;
                _isClear = value;
                Notify("IsClear");
            }
        }

        public bool IsDesk
        {
            get { return _isDesk; }
            set
            {
                if (_isDesk == value) return;
                _isDesk = value;
                Notify("IsDesk");
            }
        }

        public bool IsDrawing
        {
            get { return _isDrawing; }
            set
            {
                if (_isDrawing == value) return;
                _isDrawing = value;
                Notify("IsDrawing");
            }
        }

        public bool IsHide
        {
            get { return _isHide; }
            set
            {
                if (_isHide == value) return;
                _isHide = value;
                Notify("IsHide");
            }
        }

        public string DrawImgPath
        {
            get { return _drawImgPath; }
            set
            {
                // This setter assigns and notifies even when the path is unchanged, unlike the
                // other notifying setters.
                _drawImgPath = value;
                Notify("DrawImgPath");
            }
        }
        
        public bool IsLeft
        {
            get { return _isLeft; }
            set
            {
                if (_isLeft == value) return;
                _isLeft = value;
                Notify("IsLeft");
            }
        }

        public string MaskText
        {
            get { return _maskText; }
            set
            {
                if (_maskText == value) return;
                _maskText = value;
                Notify("MaskText");
            }
        }

        public int PenStatus
        {
            get { return _penStatus; }
            set
            {
                if (_penStatus == value) return;
                _penStatus = value;
                // Status 1 starts a timer with a 0.5 s interval, and each tick flips
                // IsLowPowerFlick, so the flag goes true and then false once per second. Any other
                // status stops the timer and forces the flag back to false.
                if (_penStatus == 1)
                {
                    if (lowpowerFlickTimer != null)
                    {
                        lowpowerFlickTimer.Tick -= LowpowerFlickTimer_Tick;
                        lowpowerFlickTimer.Stop();
                        lowpowerFlickTimer = null;
                    }
                    // A DispatcherTimer created this way ticks on the dispatcher of the thread
                    // that set PenStatus, so the flag changes on that thread.
                    lowpowerFlickTimer = new DispatcherTimer();
                    lowpowerFlickTimer.Interval = TimeSpan.FromSeconds(0.5f);
                    lowpowerFlickTimer.Tick += LowpowerFlickTimer_Tick;
                    lowpowerFlickTimer.Start();
                }
                else
                {
                    if (lowpowerFlickTimer != null)
                    {
                        lowpowerFlickTimer.Tick -= LowpowerFlickTimer_Tick;
                        lowpowerFlickTimer.Stop();
                        lowpowerFlickTimer = null;
                    }
                    IsLowPowerFlick = false;
                }
                Notify("PenStatus");
            }
        }

        private bool isLowPowerFlick = false;
        /// <summary>
        /// This is non-null only while PenStatus is 1, and the setter unhooks Tick before dropping
        /// it.
        /// </summary>
        private DispatcherTimer lowpowerFlickTimer;

        private void LowpowerFlickTimer_Tick(object sender, EventArgs e)
        {
            // The flip goes through the property, so each flip raises IsLowPowerFlick.
            IsLowPowerFlick = !IsLowPowerFlick;
        }

        public bool IsLowPowerFlick
        {
            get { return isLowPowerFlick; }
            set
            {
                if (value == isLowPowerFlick) return;
                isLowPowerFlick = value;
                Notify("IsLowPowerFlick");
            }
        }
    }

}
