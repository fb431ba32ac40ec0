/*
 * Runs a dialog for renaming an EditorModel. SetEditorModel copies the current name into
 * CourseName, which the window's own bindings edit. Only the OK command, or pressing Enter in the
 * text box, writes CourseName back to the model and sets DialogResult to true. Closing or clearing
 * leaves the model untouched, and each property notifies only on a real change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;

namespace WelneVel.App.Modules.Main
{
    /// <summary>
    /// EditNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EditNameWindow : WelneVel.App.Controls.BaseWindow, INotifyPropertyChanged
    {

        public EditorModel EditorModel { get; set; }


        private string _courseName;

        public string CourseName
        {
            get
            {
                return _courseName;
            }
            set
            {
                // Ordinal comparison treats case-only edits as real changes and skips the
                // notification for an identical string.
                if (string.Equals(_courseName, value, StringComparison.Ordinal))
                    return;

                _courseName = value;

                OnPropertyChanged("CourseName");
            }
        }

        private System.Windows.Input.ICommand _closeCommand;
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return this._closeCommand;
            }
            set
            {
                if (object.Equals(this._closeCommand, value))
                {
                    return;
                }
                this._closeCommand = value;
                this.OnPropertyChanged("CloseCommand");
            }
        }

        private System.Windows.Input.ICommand _okCommand;
        /// <summary>
        /// 确定
        /// </summary>
        public System.Windows.Input.ICommand OKCommand
        {
            get
            {
                return this._okCommand;
            }
            set
            {
                if (object.Equals(this._okCommand, value))
                {
                    return;
                }
                this._okCommand = value;
                this.OnPropertyChanged("OKCommand");
            }
        }

        private System.Windows.Input.ICommand _clearCommand;
        /// <summary>
        /// 清理
        /// </summary>
        public System.Windows.Input.ICommand ClearCommand
        {
            get
            {
                return this._clearCommand;
            }
            set
            {
                if (object.Equals(this._clearCommand, value))
                {
                    return;
                }
                this._clearCommand = value;
                this.OnPropertyChanged("ClearCommand");
            }
        }

        public EditNameWindow()
        {
            InitializeComponent();
            CloseCommand = new DelegateCommand(Close);
            OKCommand = new DelegateCommand(OnOKCommand);
            ClearCommand = new DelegateCommand(OnClearCommand);
            // The window is its own DataContext, so the XAML binds CourseName and the three
            // commands on this instance.
            this.DataContext = this;
        }

        /// <summary>
        /// Must be called before OK is used, since OnOKCommand writes to EditorModel without
        /// checking for null.
        /// </summary>
        public void SetEditorModel(EditorModel editorModel)
        {
            this.EditorModel = editorModel;
            this.CourseName = editorModel.Name;
        }

        public void OnOKCommand()
        {
            // After Clear, this stores null as the model's name.
            this.EditorModel.Name = CourseName;
            // Setting DialogResult closes the window when it was opened with ShowDialog. WPF
            // throws InvalidOperationException if the window was shown modelessly.
            this.DialogResult = true;
        }

        public void OnClearCommand()
        {
            this.CourseName = null;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers OK; other keys are left to the text box.
            if (e.Key == Key.Return)
            {
                this.OnOKCommand();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler before invoking it, so an unsubscribe between the check and the call
        /// cannot cause a null invocation.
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
