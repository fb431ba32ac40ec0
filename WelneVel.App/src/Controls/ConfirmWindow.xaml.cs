using System;
using System.ComponentModel;
using WelneVel.CommonUtils;

namespace WelneVel.App.Controls
{
    /// <summary>
    /// 确认对话框：确定时 DialogResult 为 true，取消或关闭时为 false。
    /// </summary>
    public partial class ConfirmWindow : BaseWindow, INotifyPropertyChanged
    {
        string confirmText;

        /// <summary>
        /// 确认提示文字
        /// </summary>
        public string ConfirmText
        {
            get => confirmText;
            set
            {
                // The ordinal compare skips the change notification when the text is unchanged.
                if (string.Equals(confirmText, value, StringComparison.Ordinal))
                    return;
                confirmText = value;
                OnPropertyChanged(nameof(ConfirmText));
            }
        }

        public System.Windows.Input.ICommand OKCommand { get; }

        public System.Windows.Input.ICommand CloseCommand { get; }

        public ConfirmWindow()
        {
            InitializeComponent();
            // Setting DialogResult closes a window opened with ShowDialog. CloseCommand closes
            // without setting it, so ShowDialog returns false.
            OKCommand = new DelegateCommand(() => DialogResult = true);
            CloseCommand = new DelegateCommand(Close);
            // The window is its own binding source, so XAML binds ConfirmText and both commands
            // directly.
            this.DataContext = this;
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
