/*
 * Runs the pen activation dialog. The window binds to itself and takes a licence code typed by the
 * user. On the activate command it sends that code, with the connected pen's id, to
 * Authority.Bind. The returned result string decides whether IsActived turns true or ErrorText
 * shows a message, and editing the code again clears any earlier error. Each property raises
 * PropertyChanged only when its value really changes, so bound controls refresh once per edit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELNERIO.Device.Pen;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Main;
using WelneVel.CommonUtils;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// AuthWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthWindow : BaseWindow, INotifyPropertyChanged
    {
        private string _licenseText;
        private string _errorText;
        private bool _isActived;


        public string LicenseText
        {
            get
            {
                return _licenseText;
            }
            set
            {
                // Ordinal comparison means a change of case alone counts as a new value. An
                // identical value returns before the change hook and the notification run.
                if (string.Equals(_licenseText, value, StringComparison.Ordinal))
                    return;
                var previousValue = LicenseText;
                _licenseText = value;
                var currentValue = LicenseText;

                // The change hook runs before the notification, so ErrorText has already been
                // cleared by the time bindings refresh LicenseText.
                OnLicenseTextChanged(previousValue, currentValue);
                OnPropertyChanged("LicenseText");
            }
        }

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                    return;

                _errorText = value;

                OnPropertyChanged("ErrorText");
            }
        }

        public bool IsActived
        {
            get { return _isActived; }
            set
            {
                if (_isActived == value) return;
                _isActived = value;
                OnPropertyChanged("IsActived");
            }
        }

        private System.Windows.Input.ICommand _activeCommand;
        /// <summary>
        /// 激活
        /// </summary>
        public System.Windows.Input.ICommand ActiveCommand
        {
            get
            {
                return this._activeCommand;
            }
            set
            {
                if (object.Equals(this._activeCommand, value))
                {
                    return;
                }
                this._activeCommand = value;
                this.OnPropertyChanged("ActiveCommand");
            }
        }

        private System.Windows.Input.ICommand _closeJunkWindowCommand;
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return this._closeJunkWindowCommand;
            }
            set
            {
                if (object.Equals(this._closeJunkWindowCommand, value))
                {
                    return;
                }
                this._closeJunkWindowCommand = value;
                this.OnPropertyChanged("CloseCommand");
            }
        }

        public AuthWindow()
        {
            InitializeComponent();
            // The commands are created before DataContext is set, so the first binding pass
            // already sees them. CloseCommand only closes the window.
            ActiveCommand = new DelegateCommand(OnActiveCommand);
            CloseCommand = new DelegateCommand(Close);
            // Binding to the window itself lets the XAML refer to LicenseText, ErrorText,
            // IsActived and both commands directly on this instance.
            this.DataContext = this;
        }


        /// <summary>
        /// Executes when the LicenseText property has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public void OnLicenseTextChanged(object oldValue, object newValue)
        {
            this.ErrorText = null;
        }

        /// <summary>
        /// 激活
        /// </summary>
        public void OnActiveCommand()
        {
            BehaviorManager.Track("智能笔激活");

            // Without a connected pen there is no id to bind the code to. The user is told to
            // reconnect, and no request is sent.
            if (string.IsNullOrEmpty(PenManager.Instance.CurrentPenId))
            {
                WelneVel.App.Controls.MessageNotifier.Info("智能笔已断开连接，请重新连接智能笔");
                return;
            }

            //输入的授权码不含前缀，此处补上
            string rt = Authority.Instance.Bind(PenManager.Instance.CurrentPenId, "ty-" + LicenseText);

            // Bind returns the server's result code, or "-1" when the request failed. "000000" is
            // treated as success. Any code not listed here leaves both IsActived and ErrorText
            // unchanged, so the user sees no message for it.
            switch (rt)
            {
                case "000000":
                    IsActived = true;
                    break;
                case "-1":
                    ErrorText = "无法连接到服务器，请检查网络。";
                    break;
                case "000022":
                    ErrorText = "授权码已被使用。";
                    break;
                case "000023":
                    ErrorText = "授权码不存在。";
                    break;
                case "000021":
                    ErrorText = "授权码无效。";
                    break;

            }

        }




        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            var eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
