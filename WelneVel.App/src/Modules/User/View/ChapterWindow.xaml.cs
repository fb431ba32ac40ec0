/*
 * Lets the current user pick a chapter of the selected textbook as a dialog, and sets DialogResult
 * to true only once a chapter is chosen. The constructor and the Loaded handler both try to make
 * sure a textbook is selected, first from the list the user already holds and then by loading that
 * list. If no textbook remains, the window shows a notice and closes with DialogResult false. The
 * commands are bound through a DataContext set to the window itself. A tree click writes the
 * chapter onto the shared current user, and OK then checks that value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.User.Model;
using WelneVel.CommonUtils;

namespace WelneVel.App.Modules.User.View
{
    /// <summary>
    /// ChapterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChapterWindow : Window, INotifyPropertyChanged
    {
        private ICommand _cancelCommand;
        private ICommand _okCommand;
        private ICommand _treeItemClickCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                // Assigning the same command again skips the change notification; the other two
                // command properties follow the same pattern.
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OKCommand
        {
            get { return _okCommand; }
            set
            {
                if (Equals(_okCommand, value)) return;
                _okCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TreeItemClickCommand
        {
            get { return _treeItemClickCommand; }
            set
            {
                if (Equals(_treeItemClickCommand, value)) return;
                _treeItemClickCommand = value;
                OnPropertyChanged();
            }
        }

        public ChapterWindow()
        {
            InitializeComponent();

            // 初始化教材，如果未选择教材目录选择第一个教材
            var user = UserService.Instance.CurrentUser;
            // Null-conditional access covers both a missing current user and a missing selection.
            // An empty TextBookList leaves the selection null through FirstOrDefault, and the
            // Loaded handler then deals with it.
            if (user?.SelectedTextbook == null)
            {
                if (user?.TextBookList != null) user.SelectedTextbook = user.TextBookList.FirstOrDefault();
            }

            this.CancelCommand = new DelegateCommand(OnCancelCommand);
            this.OKCommand = new DelegateCommand(OnOKCommand);
            this.TreeItemClickCommand = new DelegateCommand<Chapter>(OnTreeItemClickCommand);

            // This runs after the commands are assigned, so the first binding pass already sees
            // them; later reassignments still notify through PropertyChanged.
            this.DataContext = this;
            Loaded += ChapterWindow_Loaded;
        }

        private async void ChapterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var user = UserService.Instance.CurrentUser;
            if (user?.SelectedTextbook == null)
            {
                // While an InfoWindow singleton already exists, the handler returns without
                // loading, and the window stays open with no textbook.
                if (Singleton<InfoWindow>.HasInstance) return;
                if (user != null)
                {
                    await user.LoadTextBookAsync();
                    user.SelectedTextbook = user.TextBookList.FirstOrDefault();
                }
                if (user?.SelectedTextbook == null)
                {
                    Singleton<InfoWindow>.Instance.Owner = this;
                    Singleton<InfoWindow>.Instance.InfoText = "教材为空，无法上传云盘";
                    Singleton<InfoWindow>.Instance.ShowDialog();
                    // DialogResult false tells the caller that opened this window with ShowDialog
                    // that the dialog was cancelled.
                    DialogResult = false;
                    Close();
                }
            }
        }

        public void OnTreeItemClickCommand(Chapter chapter)
        {
            // The drop-down is closed and the choice is stored on the current user rather than on
            // this window, so OnOKCommand and later code read it from UserService.
            treecombobox.IsDropDownOpen = false;
            UserService.Instance.CurrentUser.SelectedChapter = chapter;
        }

        public void OnOKCommand()
        {
            // A null chapter keeps the dialog open and shows a notice instead of returning true.
            if (UserService.Instance.CurrentUser.SelectedChapter == null)
            {
                Singleton<InfoWindow>.Instance.Owner = this;
                Singleton<InfoWindow>.Instance.InfoText = "该教材目录为空，无法上传云盘";
                Singleton<InfoWindow>.Instance.ShowDialog();
                return;
            }
            DialogResult = true;
            Close();
        }

        public void OnCancelCommand()
        {
            DialogResult = false;
            Close();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
