/*
 * Lets the user change a clip's playback speed in two linked ways: a slider and an editable
 * duration string, both derived from the clip set as DataContext. Slider value 0 maps to 1/8x
 * speed, 1 to 1x and 2 to 8x. The clip's SpeedRatio stores the inverse of the speed, as a duration
 * multiplier. Committing either control goes through _DoSpeedRatio, which snapshots the clip and
 * applies the ratio. For audio or music clips it can push later clips along after the user
 * confirms. On success it records an undo entry and raises the "调速" event. After an undo, a
 * refresh event recomputes the slider and duration from the clip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// SpeedControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedControl : UserControl, INotifyPropertyChanged
    {
        private double _sliderValue;
        private double _duration;
        /// <summary>
        /// Accepts digits with at most one dot and optional digits after it, such as "5", "5." and
        /// "12.34". A sign, a leading dot or empty text does not match.
        /// </summary>
        private string _durationPattern = @"^[\d]+[\.]{0,1}[\d]*$";
        private BaseTimeModel _currentBaseTimeModel;//当前编辑的时间基础单位--视频、音频、音乐等
        /// <summary>
        /// Starts at 1, the slider position for 1x speed.
        /// </summary>
        private double _prevSliderValue = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public double SliderValue
        {
            get { return _sliderValue; }
            set
            {
                if (_sliderValue == value)
                {
                    return;
                }
                // The old value is captured before assignment so _prevSliderValue holds the value
                // being replaced. A declined change resets the slider from the clip's SpeedRatio.
                var oldValue = SliderValue;
                _sliderValue = value;
                // SliderValueStr is computed from SliderValue, so it is notified whenever the
                // slider value changes.
                OnPropertyChanged("SliderValueStr");
                var newValue = SliderValue;
                OnSliderValueChanged(oldValue, newValue);
                OnPropertyChanged();
            }
        }

        private void OnSliderValueChanged(object oldValue, object NewValue)
        {
            double prevSliderValue;
            // The old value arrives boxed as an object, so it is recovered through its string
            // form; if parsing fails the result is 0.
            double.TryParse(oldValue.ToString(), out prevSliderValue);
            this._prevSliderValue = prevSliderValue;
        }

        public string SliderValueStr
        {
            get
            {
                // Two straight pieces that meet at 1. Values up to 1 run from 0.125x to 1x, so 0.5
                // gives 0.56x. Above 1, each unit adds 7x, so 1.5 gives 4.50x and 2 gives 8.00x.
                var r = SliderValue <= 1 ? 1d / 8 + (SliderValue * 7) / 8 : (SliderValue - 1) * 7 + 1;
                return r.ToString("0.00") + "x";
            }
        }

        public double Duration
        {
            get { return _duration; }
            set
            {
                if (_duration == value)
                {
                    return;
                }

                _duration = value;
                // DurationStr is computed from Duration, so it is notified as well.
                OnPropertyChanged("DurationStr");
                OnPropertyChanged();
            }
        }

        public string DurationStr
        {
            get
            {
                TimeSpan ts = TimeSpan.FromMilliseconds(Duration);
                // Whole seconds padded to at least two digits, then hundredths: 2222 ms gives
                // "02.22" and 65000 ms gives "65.00".
                return Math.Floor(ts.TotalSeconds).ToString("00") + "." + ts.ToString("ff");
            }
        
            set
            {
                // Re-entering the text already shown does nothing, so no undo entry or event is
                // produced.
                if (string.Equals(DurationStr, value, StringComparison.Ordinal))
                {
                    return;
                }

                _prevSliderValue = SliderValue;
                double speedRatio = 1;
                // Text that does not match the pattern resets the clip to normal speed, with the
                // slider at 1 and a ratio of 1.
                if (string.IsNullOrEmpty(DurationStr) || !Regex.IsMatch(value, _durationPattern))
                {
                    SliderValue = 1;
                    speedRatio = 1;
                }
                else
                {
                    string[] timeSegment = value.Split('.');
                    // Any digits after the first two past the dot are dropped.
                    if (timeSegment.Length > 1 && timeSegment[1].Length > 2)
                    {
                        timeSegment[1] = timeSegment[1].Substring(0, 2);
                    }
                    int sec = 0, msec = 0;
                    // A failed parse, such as a seconds value too large for int, leaves 0.
                    int.TryParse(timeSegment[0], out sec);
                    if (timeSegment.Length > 1)
                    {
                        int.TryParse(timeSegment[1], out msec);
                    }
                    TimeSpan dur = new TimeSpan(0, 0, 0, sec, msec);
                    double newDur = dur.TotalMilliseconds;
                    // Durations are limited to 1/8 to 8 times the clip's base Duration, matching
                    // the 8x to 1/8x speed range. A 10000 ms clip allows 1250 to 80000 ms.
                    double maxDur = _currentBaseTimeModel.Duration * 8;
                    double minDur = _currentBaseTimeModel.Duration / 8;

                    // //加速8倍，减速1/8倍。如果输入值超过时长范围，需要修正
                    if (newDur < minDur)
                    {
                        newDur = minDur;
                    }
                    else if (newDur > maxDur)
                    {
                        newDur = maxDur;
                    }

                    //变速比计算
                    speedRatio = _currentBaseTimeModel.Duration / newDur;
                    //滑块值计算
                    if (speedRatio <= 1)
                    {
                        // Inverse of the SliderValueStr mapping: speed 0.125 gives slider 0 and
                        // speed 1 gives slider 1.
                        SliderValue = (speedRatio - 1d / 8) * 8 / 7;
                    }
                    else
                    {
                        // Speed 8 gives slider 2.
                        SliderValue = 1 + ((speedRatio - 1) / 7);
                    }
                }
                // The text path computes a playback speed, but the model stores its inverse, so
                // the speed is inverted here. For a 10000 ms clip, "5" gives speed 2, slider 1 +
                // 1/7 ≈ 1.143 and SpeedRatio 0.5.
                _DoSpeedRatio(1 / speedRatio);
                // Read back from the model instead of using newDur, so when the change is declined
                // or refused the text returns to the clip's existing duration.
                Duration = _currentBaseTimeModel.Duration * _currentBaseTimeModel.SpeedRatio;
                // Raised for every text change that gets this far, declined ones included, in
                // addition to the raise inside _DoSpeedRatio on success.
                GlobalEvent.FireEvent("调速");

                // Raised explicitly because Duration's setter stays silent when the value is
                // unchanged, for example after a declined change, so bound text is still
                // refreshed.
                OnPropertyChanged("DurationStr");
            }
        }

        public SpeedControl()
        {
            InitializeComponent();

            this.DataContextChanged += SpeedControl_DataContextChanged;
            // Clicking anywhere on the control moves keyboard focus to the slider, away from any
            // text box.
            this.MouseLeftButtonDown += (s, e) => { this.slider.Focus(); };
            // The handler recomputes the slider and duration from the clip's SpeedRatio after an
            // undo without calling _DoSpeedRatio, so it pushes no history.
            Loaded += (s, e) =>
            {
                //监听调速领域操作时间
                GlobalEvent.On("调速撤消刷新", () =>
                {
                    var speedRatio = 1 / _currentBaseTimeModel.SpeedRatio;
                    if (speedRatio <= 1)
                    {
                        SliderValue = (speedRatio - 1d / 8) * 8 / 7;
                    }
                    else
                    {
                        SliderValue = 1 + ((speedRatio - 1) / 7);
                    }

                    Duration = _currentBaseTimeModel.Duration * _currentBaseTimeModel.SpeedRatio;
                });
            };

            Unloaded += (s, e) => GlobalEvent.Un("调速撤消刷新", this);
        }

        // 数据源变化，需要重新计算滑块值
        private void SpeedControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null context or a cut effect leaves the previous clip and slider state in place.
            if (e.NewValue == null || e.NewValue is CutEffectModel)
            {
                return;
            }

            this._currentBaseTimeModel = e.NewValue as BaseTimeModel;

            // SpeedRatio is the duration multiplier, so its inverse is the playback speed used by
            // the slider mapping: SpeedRatio 0.5 gives speed 2 and slider ≈ 1.143.
            var speedRatio = 1 / _currentBaseTimeModel.SpeedRatio;
            if (speedRatio <= 1)
            {
                SliderValue = (speedRatio - 1d / 8) * 8 / 7;
            }
            else
            {
                SliderValue = 1 + ((speedRatio - 1) / 7);
            }

            // 更新时长
            Duration = _currentBaseTimeModel.Duration * _currentBaseTimeModel.SpeedRatio;
        }

        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            double speedRatio = 0;
            // The clip is changed only on mouse release, so dragging alone changes just the
            // displayed speed. The slider value is turned into a speed and then inverted: slider
            // 0.5 gives speed 0.5625 and a ratio of about 1.778.
            if (SliderValue <= 1)
            {
                speedRatio = 1 / (1d / 8 + (SliderValue * 7) / 8);
            }
            else
            {
                speedRatio = 1 / ((SliderValue - 1) * 7 + 1);
            }

            _DoSpeedRatio(speedRatio);
        }

        private void _DoSpeedRatio(double speedRatio)
        {
            // The shared editor model holds the track lists and the undo stack that this method
            // changes.
            EditorModel editor = Singleton<EditorWindow>.Instance.EditorModel;

            // 赋值
            BaseTimeModel oldBase = _currentBaseTimeModel.BsonDeepClone();
            // oldBase is a deep copy taken before any change, so the undo entry keeps the previous
            // state next to the live, modified clip. Video clips change length without affecting
            // other clips and need no confirmation.
            if (_currentBaseTimeModel is CutVideoModel)
            {
                _currentBaseTimeModel.SpeedRatio = speedRatio;
                Duration = _currentBaseTimeModel.Duration * speedRatio;

                // 调速操作，进入历史记录栈
                editor.UndoStack.Push(new OperateHistory(TrackType.视频)
                {
                    OperateType = OperateType.调速,
                    Modified = new Tuple<BaseTimeModel, BaseTimeModel>(oldBase, _currentBaseTimeModel),
                });
            }
            //处理的非视频片段，比如CutAudioModel、CutMusicModel
            else
            {
                //调速后需要影响跟在其后面的CutAudio视频
                //记录修改的CutModel的原始位置，用于反操作
                Dictionary<BaseTimeModel, double> dic = new Dictionary<BaseTimeModel, double>();
                // The new length on the timeline is the base duration times the ratio.
                double newDur = _currentBaseTimeModel.Duration * speedRatio;//计算得到的新时长

                TrackType target = TrackType.无;
                IOrderedEnumerable<CutAudioModel> cutList = null;
                //音频
                var cuta = _currentBaseTimeModel as CutAudioModel;
                // The clip's track is found by which list contains it. That list, ordered by
                // start, is then used to find the clips after it.
                if (editor.CutAudioList.IndexOf(cuta) >= 0)
                {
                    cutList = editor.CutAudioList.OrderBy(c => c.StartPosition);
                    target = TrackType.音频;
                }
                else if (editor.CutMusicList.IndexOf(cuta) >= 0)
                {
                    cutList = editor.CutMusicList.OrderBy(c => c.StartPosition);
                    target = TrackType.音乐;
                }
                else
                {
                    // A clip in neither list is logged and reported, and the method returns before
                    // changing anything or recording history.
                    Log.Error("要调速的片断既不是音频也不是音乐");
                    AppCenter.TrackException(new Exception("要调速的片断既不是音频也不是音乐"), null);
                    return;
                }

                //保存调速影响后面的那个片段
                var nextMaxModel = cutList?.FirstOrDefault(c => c.StartPosition > _currentBaseTimeModel.StartPosition);
                // Only the first clip on the same track that starts after this one, found just
                // above, is checked for overlap.
                CutAudioModel currentCutAudio = _currentBaseTimeModel as CutAudioModel;

                bool changedConfirmed;//是否确认调速

                //判断是否在替换范围内，是，进入确认操作；否，继续替换操作
                if (nextMaxModel != null && ((currentCutAudio.StartPosition + newDur) > nextMaxModel.StartPosition))
                {
                    // Overlap means the resized clip would end past the next clip's start. For
                    // example, start 1000 plus 5000 ms ends at 6000, past a next start of 4000;
                    // only then is the user asked.
                    var confirmWindow = Singleton<ConfirmWindow>.Instance;
                    confirmWindow.ConfirmText = "变速后会引起后方音频片断错位，是否变速";
                    changedConfirmed = Singleton<ConfirmWindow>.ShowDialog();
                }
                else
                {
                    changedConfirmed = true;
                }
                

                if (changedConfirmed)
                {
                    //处理跟在选中模型后面的模型
                    if (nextMaxModel != null && ((currentCutAudio.StartPosition + newDur) > nextMaxModel.StartPosition))
                    {
                        //确认了，会影响整个时间轴后面的片段变化，[当前片段]-->结尾
                        IEnumerable<CutAudioModel> models = cutList.SkipWhile(c => c.StartPosition <= currentCutAudio.StartPosition);

                        //要偏移的偏移量:新的结束时间-被替换后首个模型开始时间
                        var offset = currentCutAudio.StartPosition + newDur - models.FirstOrDefault().StartPosition;

                        //依次修改每个模型的开始位置
                        foreach (var cutModel in models)
                        {
                            // In that example the offset is 6000 - 4000 = 2000, and every later
                            // clip moves right by it, which keeps their gaps. Each original start
                            // is saved first so undo can restore it.
                            dic.Add(cutModel, cutModel.StartPosition);
                            cutModel.StartPosition += offset;
                        }
                    }

                    //设置速率和时间数据
                    _currentBaseTimeModel.SpeedRatio = speedRatio;
                    Duration = _currentBaseTimeModel.Duration * speedRatio;
                }
                //不确认变化，滑块和时长文本返回变化前的值
                else
                {
                    var rate = 1 / _currentBaseTimeModel.SpeedRatio;
                    SliderValue = rate <= 1 ? (rate - 1d / 8) * 8 / 7 : 1 + ((rate - 1) / 7);
                    // Returns before the undo push and the event, leaving the clip and the other
                    // clips untouched.
                    return;
                }

                // 调速操作，进入历史记录栈
                editor.UndoStack.Push(new OperateHistory(target)
                {
                    OperateType = OperateType.调速,
                    Modified = new Tuple<BaseTimeModel, BaseTimeModel>(oldBase, _currentBaseTimeModel),
                    SpeedModifyDic = dic
                });
            }

            // Reached only on success; the refused and declined paths return earlier.
            GlobalEvent.FireEvent("调速");
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the slider, away from the text box, so an edit that is
            // committed on losing focus takes effect.
            if (e.Key == Key.Return)
            {
                this.slider.Focus();
            }
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
