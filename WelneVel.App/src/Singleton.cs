using System.Windows;

namespace WelneVel.App
{
    /// <summary>
    /// 窗体自动实现Singleton类，使用时，可以直接使用Singleton<窗体类型>.Instance；
    /// 窗口默认不再使用时自动释放；
    /// 使用静态方法Show、ShowDialog显示窗口。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class Singleton<T> where T : class, new()
    {
        private volatile static T _instance;

        /// <summary>
        /// Lazy creation with no lock. volatile only makes the latest assignment visible across
        /// threads.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    // For windows, a Closed handler clears the slot, so a closed window is never
                    // reused and the next access builds a new one.
                    return ResetAndGetInstance();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 是否存在实例
        /// </summary>
        public static bool HasInstance
        {
            // Does not create an instance. Callers use it to check without side effects.
            get { return _instance != null; }
        }

        public static void Show()
        {
            if (_instance == null)
            {
                ResetAndGetInstance();
            }
            // When T is not a Window, the instance just obtained is discarded and nothing is
            // shown. ShowDialog then returns false.
            if (_instance is Window)
            {
                var win = _instance as Window;
                win.Show();
                win.Activate();
            }
            else
            {
                _instance = null;
            }
        }

        public static bool ShowDialog()
        {
            if (_instance == null)
            {
                ResetAndGetInstance();
            }
            if (_instance is Window)
            {
                // Only a DialogResult of true gives true. False, or closing without a result,
                // gives false.
                return (_instance as Window).ShowDialog() == true;
            }
            else
            {
                _instance = null;
                return false;
            }
        }

        private static T ResetAndGetInstance()
        {
            if (_instance == null)
            {
                CreateInstance();
                if (_instance is Window)
                {
                    // Closed, not Closing: a window that cancels its closing (MainWindow hides
                    // to the tray) stays the instance.
                    (_instance as Window).Closed += (sender, e) =>
                    {
                        _instance = null;
                    };
                }
            }
            return _instance;
        }

        private static void CreateInstance()
        {
            _instance = new T();
        }
    }
}
