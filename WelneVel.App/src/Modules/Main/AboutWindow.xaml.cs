/*
 * Backs an about dialog that binds to itself. The constructor fills the version string from
 * App.DisplayVersionStr and builds a close command that wraps Close. Both properties raise
 * PropertyChanged only when their value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : Window, INotifyPropertyChanged
    {
        private string _VersionStr;
        public string VersionStr { get { return _VersionStr; } set { if (string.Equals(_VersionStr, value)) return; _VersionStr = value; OnPropertyChanged("VersionStr"); } }


        private ICommand _CloseCommand;
        public ICommand CloseCommand { get { return _CloseCommand; } set { if (Equals(_CloseCommand, value)) return; _CloseCommand = value; OnPropertyChanged("CloseCommand"); } }

        public AboutWindow()
        {
            InitializeComponent();
            VersionStr = App.DisplayVersionStr;
            CloseCommand = new CommonUtils.DelegateCommand(Close);
            // DataContext is set after both properties are assigned, so the XAML bindings find
            // their values already in place when they attach.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
