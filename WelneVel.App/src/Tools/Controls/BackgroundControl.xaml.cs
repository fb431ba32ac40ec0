/*
 * Shows background thumbnails as a horizontally paged strip of six items per page and writes the
 * chosen image's pack URI into the shared course. Pages change through the previous/next commands,
 * which call ChangePage, or by touch. In the touch path, ManipulationDelta drags the panel by
 * changing Canvas.Left, and ManipulationCompleted hands the final offset to changePos, which
 * either turns the page or snaps back. Both paths play a storyboard on the panel's
 * TranslateTransform; its Completed handler updates currentSelect, resets Canvas.Left to the
 * settled page offset and clears isInMove. isInMove, guarded by changeLock, stops a command from
 * starting while another move is running.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls
{
    /// <summary>
    /// BackgroundControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackgroundControl : UserControl
    {
        #region private_field

        /// <summary>
        /// 页数缓存
        /// </summary>
        private int pageCount;
        /// <summary>
        /// 每一页的宽度缓存
        /// </summary>
        private double pageWidth;
        /// <summary>
        /// 是否处在移动中
        /// </summary>
        private bool isInMove;
        /// <summary>
        /// 动画效果
        /// </summary>
        Storyboard sboard;

        #endregion

        /// <summary>
        /// ViewModel实例对象
        /// </summary>
        private BackgroundViewModel _viewModel;

        /// <summary>
        /// ViewModel实例的getter
        /// </summary>
        public BackgroundViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// 向前
        /// </summary>
        public ICommand PreCommand { get; private set; }

        /// <summary>
        /// 向后
        /// </summary>
        public ICommand NextCommand { get; private set; }
        /// <summary>
        /// 单击
        /// </summary>
        public ICommand ClickCommand { get; private set; }

        /// <summary>
        /// 控制翻页的状态参数
        /// </summary>
        private bool isCompleteManipulation;
        /// <summary>
        /// 当前选择页
        /// </summary>
        public int currentSelect = 1;

        private Point _oldPositoin = new Point(0, 0);
        /// <summary>
        /// Guards the test-and-set of isInMove in ChangePage and its reset in the completion
        /// handlers.
        /// </summary>
        private object changeLock = new object();

        /// <summary>
        /// backGround构造函数
        /// </summary>
        public BackgroundControl()
        {
            this.InitializeComponent();
            _viewModel = new BackgroundViewModel();
            this.PreCommand = new DelegateCommand(OnPre);
            this.NextCommand = new DelegateCommand(OnNext);
            this.ClickCommand = new DelegateCommand<object>(OnBackgroundClick);
            this.DataContext = this;
            // With the 20 entries the view model creates, 20 / 6.0 = 3.33 rounds up to 4 pages. An
            // empty collection gives 0, which SetBtnStatus treats like a single page.
            this.pageCount = (int)Math.Ceiling((double)_viewModel.BackgroundModel.Count / 6.0);
            // Runs before Loaded, so the button state depends only on currentSelect = 1 and
            // pageCount.
            this.SetBtnStatus();
            InitEvents();

            // Groups the collection's default view by each ThumbModel's GroupName, so views bound
            // to the collection see it grouped.
            CollectionViewSource.GetDefaultView(_viewModel.BackgroundModel).GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
        }

        /// <summary>
        /// 初始化触摸事件
        /// </summary>
        private void InitEvents()
        {
            this.canvasPageContent.ManipulationStarted += Canvas_ManipulationStarted;
            this.canvasPageContent.ManipulationCompleted += Canvas_ManipulationCompleted;
            this.canvasPageContent.ManipulationDelta += Canvas_ManipulationDelta;
            this.canvasPageContent.ManipulationInertiaStarting += Canvas_ManipulationInertiaStarting;
            this.Loaded += BackgroundControl_Loaded;
        }
        /// <summary>
        /// loaded事件
        /// 获取画布的宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundControl_Loaded(object sender, RoutedEventArgs e)
        {
            // pageWidth is cached once here and used by ChangePage and the completion handlers,
            // while changePos reads ActualWidth afresh.
            this.pageWidth = this.canvasPageContent.ActualWidth;
        }
        /// <summary>
        /// 下一页
        /// </summary>
        private void OnNext()
        {
            this.ChangePage(true);
        }
        /// <summary>
        /// 上一页
        /// </summary>
        private void OnPre()
        {
            this.ChangePage(false);
        }
        /// <summary>
        /// 背景图单击事件
        /// </summary>
        /// <param name="ob"></param>
        private void OnBackgroundClick(object ob)
        {
            // ob must be non-null; its string form is used directly as the image file name.
            string className = ob.ToString();
            // Names containing 纯, such as the 纯色 tags in BackgroundViewModel, resolve to the
            // thumbnail folder. Every other name resolves to the large-image folder, e.g. "7"
            // gives .../大图/7.png.
            if (className.Contains("纯"))
            {
                string path = @"pack://application:,,,/WelneVel.App;Component/Images/Background/缩略图/" + className + ".png"; 
                Course.Instance.BackgroundImagePath = path;
            }
            else
            {
                string path = @"pack://application:,,,/WelneVel.App;Component/Images/Background/大图/" + className + ".png";
                Course.Instance.BackgroundImagePath = path;
            }
        }
        /// <summary>
        /// 改变选择项
        /// </summary>
        /// <param name="isRight">true 下一页   false 上一页</param>
        private void ChangePage(bool isRight)
        {
            // Test-and-set under the lock: a second call while a move runs returns without doing
            // anything. Every later exit must clear isInMove again, either directly or through a
            // storyboard Completed handler.
            lock (changeLock)
            {
                if (this.isInMove)
                {
                    return;
                }
                this.isInMove = true;
            }

            if (isRight)
            {
                // Already on the last page: release the flag and stop, so nothing moves.
                if (currentSelect == pageCount)
                {
                    lock (changeLock)
                    {
                        this.isInMove = false;
                    }
                    return;
                }
                this.isInMove = true;

                double left = Canvas.GetLeft(wrapPanelPages);

                // Canvas.Left sits at the settled page offset, so the translate animation runs
                // from 0 to one page width to the left. The duration formula gives 1000 * |w - 0|
                // / w = 1000 ms for any width.
                double formX = 0;
                double toX = -pageWidth;
                double time = 1000 * Math.Abs(Math.Abs(toX) - Math.Abs(formX)) / pageWidth;
                sboardRightBegin(formX, toX, time);
            }
            else
            {
                //向右
                if (currentSelect == 1)
                {
                    // Already on page 1: release the flag and do nothing.
                    lock (changeLock)
                    {
                        this.isInMove = false;
                    }
                    return;
                }
                this.isInMove = true;
                double left = Canvas.GetLeft(wrapPanelPages);

                double sel = ((double)currentSelect - 1.0) * pageWidth;
                // Adding (currentSelect - 1) * pageWidth to the settled Canvas.Left of
                // -(currentSelect - 1) * pageWidth gives 0. For example, page 3 at width 400 gives
                // -800 + 800 = 0, which animates to +400 over 1000 ms.
                double formX = left + (currentSelect - 1) * pageWidth;
                double toX = pageWidth;
                double time = 1000 * Math.Abs(Math.Abs(toX) - Math.Abs(formX)) / pageWidth;
                sboardLeftBegin(formX, toX, time);
            }
        }

        /// <summary>
        /// 开始切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Canvas_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // Only gestures whose source is the canvas itself get inertia. DesiredDeceleration
            // works out to 0.0000096 device-independent units per millisecond squared.
            if (e.OriginalSource == canvasPageContent)
            {
                e.TranslationBehavior = new InertiaTranslationBehavior
                {
                    InitialVelocity = e.InitialVelocities.LinearVelocity,
                    DesiredDeceleration = 96.0 / 1000.0 / 1000.0 / 10.0
                };
                // No delta has arrived since the last completion, so inertia is cancelled.
                if (!isCompleteManipulation)
                {
                    e.Cancel();
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// 触摸操作改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Canvas_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Drags the panel by moving Canvas.Left directly; the translate transform stays
            // untouched until an animation plays.
            Canvas.SetLeft(wrapPanelPages, Canvas.GetLeft(wrapPanelPages) + e.DeltaManipulation.Translation.X);
            var x = Math.Abs(e.DeltaManipulation.Translation.X);

            // The first inertial delta is applied and the manipulation is then completed, so
            // inertia adds at most one extra step before changePos runs.
            if (e.IsInertial)
            {
                e.ReportBoundaryFeedback(e.DeltaManipulation);
                e.Complete();
            }
            // Records that the panel actually moved, which lets inertia start; the flag is cleared
            // again on completion.
            isCompleteManipulation = true;
        }


        void Canvas_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {

        }
        /// <summary>
        /// 触摸操作结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Canvas_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Cancel is called for non-inertial completions or when no delta was seen. The flag is
            // then reset and changePos always runs to settle the panel.
            if (!e.IsInertial || !isCompleteManipulation)
            {
                e.Cancel();
            }
            isCompleteManipulation = false;
            changePos();
        }
        /// <summary>
        /// 改变相对位置
        /// </summary>
        private void changePos()
        {
            //翻页最后位置判断。
            double width = this.canvasPageContent.ActualWidth;

            double sel = currentSelect - 1.0;
            // limit is the settled Canvas.Left of the current page, e.g. -400 for page 2 at width
            // 400. now below limit means the panel was dragged left, toward the next page.
            double limit = -((double)currentSelect - 1.0) * width;
            double now = Canvas.GetLeft(wrapPanelPages);


            if (now < limit)
            {
                //左侧第2页开始，可以左向滑动
                if (currentSelect == pageCount)
                {
                    //最后一页。不作处理
                    isInMove = true;
                    // On the last page there is no next page. The drag offset now - limit is
                    // replayed back to 0 on the transform. For example, now = -520 and limit =
                    // -400 give an offset of -120 and a duration of 1000 * 120 / 400 = 300 ms.
                    double formX1 = now + (currentSelect - 1) * width;
                    double toX1 = 0;
                    double time1 = 1000 * Math.Abs(formX1) / width;

                    Canvas.SetLeft(wrapPanelPages, limit);
                    sboard = CeaterAnimation_Xmove(wrapPanelPages, formX1, toX1, time1, 0);
                    sboard.Completed += sboardNoChange_Completed;
                    sboard.Begin();
                    return;
                }

                //向左，滑动距离达到预设值则翻页，否则回复原样
                bool isChange = false;
                // A drag of at least 150 units past the settled offset turns the page; shorter
                // drags snap back.
                if (Math.Abs(now - limit) >= 150)
                {
                    isChange = true;
                }


                if (isChange)
                {
                    isInMove = true;
                    // The remaining distance sets the duration. For example, an offset of -200 at
                    // width 400 animates from -200 to -400 in 1000 * (400 - 200) / 400 = 500 ms,
                    // after which sboardRight_Completed advances currentSelect.
                    double formX = now + (currentSelect - 1) * width;
                    double toX = -width;
                    double time = 1000 * Math.Abs(Math.Abs(toX) - Math.Abs(formX)) / width;

                    // Resetting Canvas.Left to limit while the transform starts at the same offset
                    // keeps the panel visually in place at the hand-off.
                    Canvas.SetLeft(wrapPanelPages, limit);
                    sboard = CeaterAnimation_Xmove(wrapPanelPages, formX, toX, time, 0);
                    sboard.Completed += sboardRight_Completed;
                    sboard.Begin();
                }
                else
                {
                    // Short drag: spring back from the offset to 0 without changing page and
                    // without setting isInMove.
                    double formX = now + (currentSelect - 1) * width;
                    double toX = 0;
                    double time = 1000 * Math.Abs(formX) / width;

                    Canvas.SetLeft(wrapPanelPages, limit);
                    sboard = CeaterAnimation_Xmove(wrapPanelPages, formX, toX, time, 0);
                    sboard.Completed += sboardNoChange_Completed;
                    sboard.Begin();
                    return;
                }
                return;
            }
            else
            {
                //左侧第一页，无法左滑
                if (currentSelect == 1)
                {
                    //第一页。不作处理
                    isInMove = true;
                    // This branch also covers zero movement (now equal to limit). On page 1, any
                    // rightward drag springs back the same way.
                    double formX1 = now + (currentSelect - 1) * width;
                    double toX1 = 0;
                    double time1 = 1000 * Math.Abs(formX1) / width;

                    Canvas.SetLeft(wrapPanelPages, limit);
                    sboard = CeaterAnimation_Xmove(wrapPanelPages, formX1, toX1, time1, 0);
                    sboard.Completed += sboardNoChange_Completed;
                    sboard.Begin();
                    return;
                }

                //向右，滑动距离达到预设值则翻页，否则回复原样
                bool isChange = false;
                // now - limit is zero or positive here, so the same 150-unit threshold applies to
                // drags toward the previous page. A zero offset snaps back with a 0 ms animation.
                if (Math.Abs(now - limit) >= 150)
                {
                    isChange = true;
                }
                if (isChange)
                {
                    isInMove = true;
                    double formX = now + (currentSelect - 1) * width;
                    // Animates toward +width with the remaining distance as the duration;
                    // sboardLeft_Completed then decrements currentSelect.
                    double toX = width;
                    double time = 1000 * Math.Abs(Math.Abs(toX) - Math.Abs(formX)) / width;

                    Canvas.SetLeft(wrapPanelPages, limit);
                    sboard = CeaterAnimation_Xmove(wrapPanelPages, formX, toX, time, 0);
                    sboard.Completed += sboardLeft_Completed;
                    sboard.Begin();
                }
                else
                {
                    double formX = now + (currentSelect - 1) * width;
                    double toX = 0;
                    double time = 1000 * Math.Abs(formX) / width;

                    Canvas.SetLeft(wrapPanelPages, limit);
                    sboard = CeaterAnimation_Xmove(wrapPanelPages, formX, toX, time, 0);
                    sboard.Completed += sboardNoChange_Completed;
                    sboard.Begin();
                    return;
                }
            }
        }

        /// <summary>
        /// 左侧翻页移动动画 开始
        /// </summary>
        /// <param name="formX"></param>
        /// <param name="toX"></param>
        /// <param name="time"></param>
        private void sboardLeftBegin(double formX, double toX, double time)
        {
            // started captures this storyboard, so its Completed handler changes page only if
            // sboard still refers to it and no later storyboard has replaced it.
            sboard = sboard = CeaterAnimation_Xmove(wrapPanelPages, formX, toX, time, 0);
            Storyboard started = sboard;
            sboard.Completed += (s, ev) => { if (started == sboard) sboardLeft_Completed(s, ev); };
            sboard.Begin();
        }
        /// <summary>
        /// 右侧翻页移动动画 开始
        /// </summary>
        /// <param name="formX"></param>
        /// <param name="toX"></param>
        /// <param name="time"></param>
        private void sboardRightBegin(double formX, double toX, double time)
        {
            sboard = sboard = CeaterAnimation_Xmove(wrapPanelPages, formX, toX, time, 0);
            Storyboard started = sboard;
            sboard.Completed += (s, ev) => { if (started == sboard) sboardRight_Completed(s, ev); };
            sboard.Begin();
        }

        /// <summary>
        /// 右侧翻页移动动画 结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sboardRight_Completed(object sender, EventArgs e)
        {
            // Runs when a move to the next page finishes. Stop ends the storyboard's effect on the
            // TranslateTransform, and Canvas.Left takes the new page's settled offset, e.g. -800
            // for page 3 at width 400.
            currentSelect += 1;
            sboard.Stop();
            this.SetBtnStatus();
            Canvas.SetLeft(wrapPanelPages, -(((double)currentSelect - 1) * pageWidth));
            lock (changeLock)
            {
                this.isInMove = false;
            }
        }
        /// <summary>
        /// 左侧翻页移动动画 结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sboardLeft_Completed(object sender, EventArgs e)
        {
            // Mirror of sboardRight_Completed for the previous page, using the cached pageWidth
            // rather than ActualWidth.
            currentSelect -= 1;
            sboard.Stop();
            this.SetBtnStatus();
            Canvas.SetLeft(wrapPanelPages, -(((double)currentSelect - 1) * pageWidth));
            lock (changeLock)
            {
                this.isInMove = false;
            }
        }
        /// <summary>
        /// 翻页动画 结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sboardPageLeft_Completed(object sender, EventArgs e)
        {
            // Stops the storyboard and releases the flag without changing currentSelect.
            sboard.Stop();
            lock (changeLock)
            {
                this.isInMove = false;
            }
            this.SetBtnStatus();
        }
        /// <summary>
        /// 无变化动画 结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sboardNoChange_Completed(object sender, EventArgs e)
        {
            // Used after a spring-back: the page stays the same, and only the flag and the buttons
            // are refreshed.
            lock (changeLock)
            {
                this.isInMove = false;
            }
            this.SetBtnStatus();
        }


        /// <summary>
        /// 设置按钮状态
        /// </summary>
        private void SetBtnStatus()
        {
            // On page 1 only "next" is enabled, and on the last page only "previous". The final
            // check overrides both when pageCount is 0 or 1; for example, a single page would
            // otherwise match the first branch and enable "next".
            if (currentSelect == 1)
            {
                btnLeft.IsEnabled = false;
                btnRight.IsEnabled = true;
            }
            else if (currentSelect == pageCount)
            {
                btnLeft.IsEnabled = true;
                btnRight.IsEnabled = false;
            }
            else
            {
                btnLeft.IsEnabled = true;
                btnRight.IsEnabled = true;
            }

            if (pageCount <= 1)
            {
                btnLeft.IsEnabled = false;
                btnRight.IsEnabled = false;
            }
        }

        /// <summary>
        /// 移动动画
        /// </summary>
        /// <param name="element"></param>
        /// <param name="formX"></param>
        /// <param name="toX"></param>
        /// <param name="animationTime"></param>
        /// <param name="waitTime"></param>
        /// <returns></returns>
        internal static Storyboard CeaterAnimation_Xmove(DependencyObject element, double formX, double toX, double animationTime, double waitTime)
        {
            var storyboard = new Storyboard();
            // A waitTime above 0 adds a keyframe animation that holds formX for waitTime ms.
            // Callers in this class pass 0, so only the move is added.
            if (waitTime > 0)
            {
                var animation = moveAnimationX(element, formX, formX, waitTime);
                storyboard.Children.Add(animation);
            }
            // An animationTime of 0 is accepted and jumps straight to toX; only a negative time
            // leaves the storyboard empty.
            if (animationTime >= 0)
            {
                var animation = moveAnimationX(element, formX, toX, animationTime);
                storyboard.Children.Add(animation);
            }
            return storyboard;
        }

        private static DoubleAnimationUsingKeyFrames moveAnimationX(DependencyObject element, double formX, double toX, double moveAnimationTime)
        {
            var animation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(animation, element);
            // The path resolves to RenderTransform.Children[3].X. The target must therefore have a
            // TransformGroup as its RenderTransform, with a TranslateTransform as its fourth
            // child.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)[3].(2)", new[]{UIElement.RenderTransformProperty,
                                                                                                     TransformGroup.ChildrenProperty,
                                                                                                     TranslateTransform.XProperty}));
            // Starts at formX at time 0 and eases out cubically to toX at moveAnimationTime
            // milliseconds.
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(formX, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 0))));
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(toX, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(moveAnimationTime)))
            { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });

            return animation;
        }
    }
}
