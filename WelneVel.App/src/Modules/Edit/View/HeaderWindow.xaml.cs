/*
 * Shows an image whose path the caller supplies, and whenever the window closes, renders the
 * selected tab's content to a new JPEG in the editor's header folder. The window is its own
 * DataContext, so bindings read EditorModel, ImagePath and CloseCommand from it. EditorModel is
 * taken once, at construction, from the shared EditorWindow instance, and the name of the saved
 * file is written back to it on close.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// HeaderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HeaderWindow : Window, INotifyPropertyChanged
    {
        private EditorModel _editorModel;
        private string _imagePath;
        private ICommand _closeCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 编辑控件数据上下文
        /// </summary>
        public EditorModel EditorModel
        {
            get { return _editorModel; }
            set
            {
                // Assigning the same model again raises no notification, so bound views are not
                // refreshed for nothing.
                if (Equals(_editorModel, value))
                {
                    return;
                }

                _editorModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 图片资源地址路径
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                // Ordinal comparison: paths that differ only in letter case still count as a
                // change and raise PropertyChanged.
                if (string.Equals(_imagePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imagePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }

                _closeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public HeaderWindow()
        {
            InitializeComponent();

            // The closing handler reads HeaderFolder from this model, so it has to be set before
            // the window can close.
            EditorModel = Singleton<EditorWindow>.Instance.EditorModel;
            // Close raises Closing, so running this command also triggers the image export in the
            // closing handler.
            CloseCommand = new DelegateCommand(Close);
            DataContext = this;

            this.Closing += HeaderWindow_Closing;
        }

        /// <summary>
        /// 设置图片路径
        /// </summary>
        /// <param name="imagePath"></param>
        public void SetImagePath(string imagePath)
        {
            ImagePath = imagePath;
        }

        private void HeaderWindow_Closing(object sender, CancelEventArgs e)
        {
            // A new GUID on every close gives a new name each time, so repeated closes produce
            // separate files instead of replacing one.
            string fileName = $"header_{Guid.NewGuid().ToString()}.jpg";
            string fullPath = EditorModel.HeaderFolder.PathCombine(fileName);
            // 保存为图片，这里是控件另存不是控件自身，这样就避免了对之前选定头文件的覆盖
            Utils.SaveToImage(this.tab.SelectedContent as FrameworkElement, fullPath);
            // Only the bare file name is stored; the folder is whatever HeaderFolder holds. The
            // handler never cancels, so this runs on every close.
            EditorModel.HeaderGeneratedName = fileName;
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
