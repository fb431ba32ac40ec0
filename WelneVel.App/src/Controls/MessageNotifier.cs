/*
 * Shows a short, self-closing notification window in the top-right area of the screen. Each window
 * runs on its own background STA thread with its own dispatcher, which the static constructor
 * starts. Callers on any thread use Show or one of the formatting helpers, and these queue the
 * window's creation on that thread. Only one notification is kept in the shared static reference:
 * creating a new one closes the previous one. A storyboard slides the template's layout grid in,
 * holds it for a time that depends on the message type, slides it out, and then closes the window.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WelneVel.Windows;

namespace WelneVel.App.Controls
{
  /// <summary>
  /// 消息提示控件。
  /// </summary>
  [TemplatePart(Name = nameof(PART_Layout), Type = typeof(Grid))]
  internal sealed class MessageNotifier : Window
  {
    #region private|internal|protected members

    /// <summary>
    /// 内部使用的消息提示控件。
    /// </summary>
    private static MessageNotifier messageNotifier;

    /// <summary>
    /// 消息提示线程的同步句柄。
    /// </summary>
    private static readonly object synchronizer = new object();

    /// <summary>
    /// 消息提示线程的调度程序。
    /// </summary>
    private static readonly Dispatcher notifierDispatcher = null;

    /// <summary>
    /// 模板中的布局网格。
    /// </summary>
    private Grid layout;

    /// <summary>
    /// 当前播放的故事板。
    /// </summary>
    private Storyboard storyboard;

    /// <summary>
    /// 运行消息提示线程的调度程序。
    /// </summary>
    private static void RunNotifierDispatcher()
    {
      // The field is declared readonly, so the thread writes its own dispatcher into it through
      // reflection rather than by assignment. Show waits for this write before queuing any work.
      Thread notifierThread = new Thread(() =>
      {
        typeof(MessageNotifier).GetField(nameof(notifierDispatcher), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.SetField).SetValue(null, Dispatcher.CurrentDispatcher);
        // Processes queued work for the rest of the process; IsBackground means this thread does
        // not keep the process alive at exit.
        Dispatcher.Run();
      })
      { Name = "Notifier", IsBackground = true };
      // WPF windows need an STA thread, and the apartment state must be set before Start.
      notifierThread.SetApartmentState(ApartmentState.STA);
      notifierThread.Start();
    }

    /// <summary>
    /// 获取消息类型对应的停留截止时间。
    /// </summary>
    /// <param name="messageType">消息类型。</param>
    /// <returns>停留截止时间。</returns>
    private static TimeSpan GetHoldEndTime(NotifyType messageType)
    {
      // The times are measured from the start of the storyboard, so they include the 640 ms
      // slide-in. For Information the grid arrives at 0.64 s and holds until 2 s. Any value other
      // than these four cases throws.
      switch (messageType)
      {
      case NotifyType.Information:
        return TimeSpan.FromSeconds(2.0);

      case NotifyType.Success:
        return TimeSpan.FromSeconds(3.0);

      case NotifyType.Error:
        return TimeSpan.FromSeconds(4.0);

      case NotifyType.Warning:
        return TimeSpan.FromSeconds(4.0);

      default:
        throw new ArgumentOutOfRangeException();
      }
    }

    #endregion private|internal|protected members

    #region class MessageNotifier

    /// <summary>
    /// 启动消息提示线程，并设置默认样式。
    /// </summary>
    static MessageNotifier()
    {
      // The notifier thread starts when the type is first used, so it may not have stored its
      // dispatcher yet when Show first runs.
      RunNotifierDispatcher();
      // Makes the theme style keyed by this type apply, and that style supplies the template with
      // PART_Layout.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageNotifier), new FrameworkPropertyMetadata(typeof(MessageNotifier)));
    }

    /// <summary>
    /// 表示消息提示控件的构造参数。
    /// </summary>
    /// <param name="text">消息提示文本。</param>
    /// <param name="notifyType">消消息类型。</param>
    /// <remarks>消息提示控件的构造函数是私有的。</remarks>
    private MessageNotifier(string text, NotifyType notifyType)
    {
      // The cast calls the instance Window.Close, because the static Close below hides it. The old
      // window's OnClosed sets the static field to null. The assignment on the next line must come
      // after this call, or that reset would clear the new window.
      if (messageNotifier != null)
        ((Window)messageNotifier).Close();

      messageNotifier = this;
      this.Text = text;
      this.NotifyType = notifyType;
      // Only the vertical position is fixed here; Left is set in the Loaded handler once the width
      // is known.
      this.Top = 48.0;
      this.Topmost = true;
      this.ShowInTaskbar = false;
      // Keeps the notification from taking focus away from the window the user is working in.
      this.ShowActivated = false;
      // Transparency is only allowed with WindowStyle.None and must be set before the window is
      // shown.
      this.AllowsTransparency = true;
      this.WindowStyle = WindowStyle.None;
      this.SourceInitialized += this.MessageNotifier_SourceInitialized;
      this.Loaded += this.MessageNotifier_Loaded;
    }

    /// <summary>
    /// 在关闭控件后清理相关资源。
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      // Clears the shared reference whether the window closed through its storyboard, the static
      // Close, or a newer notification replacing it.
      messageNotifier = null;
    }

    /// <summary>
    /// 处理控件模板更改事件。
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Gives null if the template has no Grid named PART_Layout, and that null then becomes the
      // animation's target.
      this.layout = this.GetTemplateChild(nameof(PART_Layout)) as Grid;
    }

    /// <summary>
    /// 设置窗口样式为可穿透，并且不允许激活。
    /// </summary>
    private void MessageNotifier_SourceInitialized(object sender, EventArgs e)
    {
      // The handler removes itself so it runs once. The window handle exists only from this event
      // onward.
      this.SourceInitialized -= this.MessageNotifier_SourceInitialized;
      IntPtr hwnd = new WindowInteropHelper(this).Handle;
      // The new extended style keeps the existing flags and only adds WS_EX_TRANSPARENT, so mouse
      // input passes through the notification.
      uint ws_Ex = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
      NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, ws_Ex | NativeMethods.WS_EX_TRANSPARENT);
    }

    /// <summary>
    /// 调整窗口位置，并开始播放故事板。
    /// </summary>
    private void MessageNotifier_Loaded(object sender, RoutedEventArgs e)
    {
      this.Loaded -= this.MessageNotifier_Loaded;
      // Aligns the right edge with the virtual screen width. For example, a width of 1920 and an
      // ActualWidth of 320 give Left = 1600.
      this.Left = SystemParameters.VirtualScreenWidth - this.ActualWidth;
      // The storyboard is kept in a field and started as controllable, with SnapshotAndReplace
      // replacing any animation already running on the same property.
      this.BeginStoryboard((this.storyboard = this.InitializeStoryboard()), HandoffBehavior.SnapshotAndReplace, isControllable: true);
    }

    /// <summary>
    /// 初始化故事板。
    /// </summary>
    /// <returns>初始化好的故事板。</returns>
    private Storyboard InitializeStoryboard()
    {
      Storyboard storyboard = new Storyboard();
      DoubleAnimationUsingKeyFrames translateAnimation = new DoubleAnimationUsingKeyFrames();
      // X starts at 512, so the grid begins shifted to the right, out of view.
      translateAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(512.0, KeyTime.FromTimeSpan(TimeSpan.Zero)).Frozen());
      // Eases to 0 over 640 ms.
      translateAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MessageNotifier.animationMilliseconds)), new QuinticEase() { EasingMode = EasingMode.EaseInOut }).Frozen());
      var holdEndTime = MessageNotifier.GetHoldEndTime(this.NotifyType);
      // Holds at 0 until the hold time. For Error that is 4 s.
      translateAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(holdEndTime)).Frozen());
      // Eases out to 720 over a further 640 ms. For Error the storyboard ends at 4.64 s.
      translateAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(720, KeyTime.FromTimeSpan(holdEndTime + TimeSpan.FromMilliseconds(MessageNotifier.animationMilliseconds)), new QuinticEase() { EasingMode = EasingMode.EaseIn }).Frozen());
      // The path resolves to RenderTransform.(TranslateTransform.X), so the layout grid's
      // RenderTransform must be a TranslateTransform.
      Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("(0).(1)", FrameworkElement.RenderTransformProperty, TranslateTransform.XProperty));
      Storyboard.SetTarget(translateAnimation, this.layout);
      storyboard.Children.Add(translateAnimation);
      // base.Close calls the instance Window.Close, which ends this window's ShowDialog call on
      // the notifier thread.
      storyboard.Completed += (sender, e) => { base.Close(); };
      return storyboard.Frozen();
    }

    #region NativeMethods

    /// <summary>
    /// 非托管代码外观类。
    /// </summary>
    private static class NativeMethods
    {
      /// <summary>
      /// 透明的扩展样式窗口。
      /// </summary>
      internal const int WS_EX_TRANSPARENT = 0x20;

      /// <summary>
      /// 窗口扩展样式的索引。
      /// </summary>
      internal const int GWL_EXSTYLE = -20;

      /// <summary>
      /// 设置窗口样式。
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
      internal static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

      /// <summary>
      /// 检索窗口的信息。
      /// </summary>
      [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
      internal static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
    }

    #endregion NativeMethods

    #endregion class MessageNotifier

    #region constant members

    /// <summary>
    /// 模板部分，布局网格。
    /// </summary>
    private const string PART_Layout = "PART_Layout";

    /// <summary>
    /// 动画持续毫秒数。
    /// </summary>
    private const double animationMilliseconds = 640.0;

    #endregion constant members

    #region Text

    /// <summary>
    /// 依赖属性(只读)的键。
    /// </summary>
    private static readonly DependencyPropertyKey TextPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Text), typeof(string), typeof(MessageNotifier), new PropertyMetadata(null));

    /// <summary>
    /// 依赖属性的标识，通知文本。
    /// </summary>
    public static readonly DependencyProperty TextProperty = MessageNotifier.TextPropertyKey.DependencyProperty;

    /// <summary>
    /// 获取或设置通知文本。
    /// </summary>
    public string Text { get { return (string)GetValue(MessageNotifier.TextProperty); } private set { SetValue(MessageNotifier.TextPropertyKey, value); } }

    #endregion Text

    #region IconFrameIndex

    /// <summary>
    /// 依赖属性(只读)的键。
    /// </summary>
    private static readonly DependencyPropertyKey IconFrameIndexPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IconFrameIndex), typeof(int), typeof(MessageNotifier), new PropertyMetadata(0));

    /// <summary>
    /// 依赖属性的标识，图标帧索引。
    /// </summary>
    public static readonly DependencyProperty IconFrameIndexProperty = MessageNotifier.IconFrameIndexPropertyKey.DependencyProperty;

    /// <summary>
    /// 获取或设置图标帧索引。
    /// </summary>
    public int IconFrameIndex { get { return (int)GetValue(MessageNotifier.IconFrameIndexProperty); } private set { SetValue(MessageNotifier.IconFrameIndexPropertyKey, value); } }

    #endregion IconFrameIndex

    #region NotifyType

    /// <summary>
    /// 依赖属性(只读)的键。
    /// </summary>
    private static readonly DependencyPropertyKey NotifyTypePropertyKey = DependencyProperty.RegisterReadOnly(nameof(NotifyType), typeof(NotifyType), typeof(MessageNotifier), new PropertyMetadata(NotifyType.Information, (d, e) => { d.SetValue(MessageNotifier.IconFrameIndexPropertyKey, (int)e.NewValue); }));

    /// <summary>
    /// 依赖属性的标识，通知类型。
    /// </summary>
    public static readonly DependencyProperty NotifyTypeProperty = MessageNotifier.NotifyTypePropertyKey.DependencyProperty;

    /// <summary>
    /// 获取或设置通知类型。
    /// </summary>
    public NotifyType NotifyType { get { return (NotifyType)GetValue(MessageNotifier.NotifyTypeProperty); } private set { SetValue(MessageNotifier.NotifyTypePropertyKey, value); } }

    #endregion NotifyType

    #region bool Show(string text, NotifyType notifyType)

    /// <summary>
    /// 根据指定的参数打开一个消息提示窗口。
    /// </summary>
    /// <param name="text">消息提示文本。</param>
    /// <param name="notifyType">消息类型。</param>
    public static void Show(string text, NotifyType notifyType = NotifyType.Information)
    {
      // Fails when no WPF Application object exists in the process.
      if (Application.Current == null)
        throw new InvalidOperationException("应用程序尚未启动。");
      // Waits up to 1024 ms for the notifier thread to publish its dispatcher. If it has not done
      // so by then, the call throws.
      if (MessageNotifier.notifierDispatcher == null) // 确保已使用 Run 方法开启调度程序。
        if (!SpinWait.SpinUntil(() => MessageNotifier.notifierDispatcher != null, 1024))
          throw new InvalidOperationException("时序错误。");

      // BeginInvoke returns at once, so exceptions from building or showing the window surface on
      // the notifier thread, not to the caller. ShowDialog runs a nested dispatcher loop, so later
      // queued Show calls are still processed while a notification is open.
      MessageNotifier.notifierDispatcher.BeginInvoke(new Func<bool?>(() => new MessageNotifier(text, notifyType).ShowDialog()));
    }

    #endregion bool Show(string text, NotifyType notifyType)

    #region void Info(string format, params object[] args)

    /// <summary>
    /// 显示一个信息提示。
    /// </summary>
    /// <param name="format">要格式化的文本。</param>
    /// <param name="args">格式项参数。</param>
    public static void Info(string format, params object[] args)
    {
      // string.Format throws for a null format or for format items that do not match args, before
      // anything is queued.
      MessageNotifier.Show(string.Format(format, args), NotifyType.Information);
    }

    #endregion void Info(string format, params object[] args)

    #region void Success(string format, params object[] args)

    /// <summary>
    /// 显示一个成功提示。
    /// </summary>
    /// <param name="format">要格式化的文本。</param>
    /// <param name="args">格式项参数。</param>
    public static void Success(string format, params object[] args)
    {
      // Same path as Info, but the Success type holds the window for 3 s.
      MessageNotifier.Show(string.Format(format, args), NotifyType.Success);
    }

    #endregion void Success(string format, params object[] args)

    #region void Error(string format, params object[] args)

    /// <summary>
    /// 显示一个错误提示。
    /// </summary>
    /// <param name="format">要格式化的文本。</param>
    /// <param name="args">格式项参数。</param>
    public static void Error(string format, params object[] args)
    {
      // Same path as Info; the Error type holds the window for 4 s.
      MessageNotifier.Show(string.Format(format, args), NotifyType.Error);
    }

    #endregion void Error(string format, params object[] args)

    #region void Warning(string format, params object[] args)

    /// <summary>
    /// 显示一个警报提示。
    /// </summary>
    /// <param name="format">要格式化的文本。</param>
    /// <param name="args">格式项参数。</param>
    public static void Warning(string format, params object[] args)
    {
      // Same path as Info; the Warning type holds the window for 4 s.
      MessageNotifier.Show(string.Format(format, args), NotifyType.Warning);
    }

    #endregion void Warning(string format, params object[] args)

    #region void Close()

    /// <summary>
    /// 关闭消息提示框。
    /// </summary>
    public static new void Close()
    {
      // Does nothing when no notification is open. Otherwise it runs synchronously on the notifier
      // thread, because the window can only be touched there.
      if (MessageNotifier.messageNotifier != null && MessageNotifier.notifierDispatcher != null)
        MessageNotifier.notifierDispatcher.Invoke(new Action(() =>
        {
          // Hides the window right away instead of letting the storyboard play out, then closes
          // it. Closing it clears the static reference through OnClosed.
          MessageNotifier.messageNotifier.Opacity = 0;
          MessageNotifier.messageNotifier.Visibility = Visibility.Collapsed;
          ((Window)MessageNotifier.messageNotifier).Close();
        }));
    }

    #endregion void Close()
  }
}
