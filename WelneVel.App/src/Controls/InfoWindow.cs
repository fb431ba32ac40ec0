/*
 * A WPF window that shows a message and a confirm-button label, and exposes a close command, all
 * bound against the window itself. Each property setter stores a new value and raises
 * PropertyChanged only when the value actually differs. The constructor loads the XAML, creates
 * the close command from the window's Close method, then makes the window its own DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WelneVel.CommonUtils;
using System.Collections.Concurrent;

namespace WelneVel.App.Controls
{
    /// <summary>
    /// InfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InfoWindow : BaseWindow, INotifyPropertyChanged
    {

        string infoText;
        string okText_cn;

        

        /// <summary>
        /// 信息文字
        /// </summary>
        public string InfoText
        {
            get
            {
                return infoText;
                
            }

            set
            {
                // Ordinal comparison treats values differing only in case or culture as changes;
                // null to null counts as equal, so it raises no notification.
                if (string.Equals(infoText, value, StringComparison.Ordinal))
                {
                    return;
                }

                infoText = value;
                OnPropertyChanged(nameof(InfoText));
            }
        }

        /// <summary>
        /// 确定文字
        /// </summary>
        public string OKText
        {
            get
            {
                return okText_cn;
            }

            set
            {

                if (string.Equals(okText_cn, value, StringComparison.Ordinal))
                {
                    return;
                }

                okText_cn = value;
                OnPropertyChanged(nameof(OKText));

            }
        }

        System.Windows.Input.ICommand closeCommand = null;

        /// <summary>
        /// 关闭命令
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return closeCommand;
            }

            set
            {
                // Static object.Equals handles null on either side and uses the command's own
                // equality.
                if (Equals(closeCommand, value))
                {
                    return;
                }

                closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));

            }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        public InfoWindow()
        {
            
            InitializeComponent();

            // Invoking this command closes the window.
            CloseCommand = new DelegateCommand(Close);

            // Set after the command exists, so the first binding pass already sees a non-null
            // CloseCommand; later changes reach the bindings through PropertyChanged.
            this.DataContext = this;
           
        }

        #region Property Changed
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        
        public virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// The field target puts NonSerialized on the event's backing delegate, so serializers that
        /// honour it skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
