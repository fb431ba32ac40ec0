using System.Windows.Threading;

namespace WelneVel.App
{
    public static class WpfApplication
    {
        /// <summary>
        /// Runs the dispatcher queue of the current thread down to background priority, so pending
        /// layout and render work is done before the caller goes on.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
