/*
 * Runs the sign-in dialog: it checks the account and password, asks UserService for the platforms
 * that match the account, and either logs in on a single match or shows a platform list to choose
 * from. A successful online login loads textbooks and net disk info together, reports the user,
 * adds it to the local list, sets it as CurrentUser and closes. LoginState drives both the visual
 * state of root and which input handlers act. Each attempt replaces _cts, and the cancel, close
 * and closing paths cancel it. Failures other than a requested cancellation or a LoginException
 * fall back to offline login.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.Model.Platform;
using WelneVel.App.Modules.User.Model.User70;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.User.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : BaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// One login attempt uses this at a time. LoginCommand and PlatformLoginCommand each
        /// replace it, _DoLoginAsync and _OfflineLoginAsync read its token, and the cancel, close
        /// and closing handlers cancel it.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _userName;
        private bool _isRemember;
        private string _userNameError;
        private string _passwordError;
        private string _commonError;
        private List<LoginPlatform> _platformList;
        private List<User7Org> _user7TopOrgList;
        private ObservableCollection<UserModel> _localUsers;
        private LoginState _loginState;
        /// <summary>
        /// Holds the user passed in by the multi-school event until SchoolSelectCommand writes the
        /// chosen school onto it.
        /// </summary>
        private UserModel _multiSchoolUser;

        public string WindowTitle
        {
            get { return "微课通 V" + App.DisplayVersionStr; }
        }

        /// <summary>
        /// 账号
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (string.Equals(_userName, value)) return;
                // The old value is captured first. OnUserNameChanged then matches the new UserName
                // against local users before this property raises its own notification, so the
                // password box and IsRemember are already updated when bindings refresh.
                var oldValue = UserName;
                _userName = value;
                OnPropertyChanged(nameof(DeleteUserCommand));
                OnUserNameChanged(oldValue, UserName);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 记住密码
        /// </summary>
        public bool IsRemember
        {
            get { return _isRemember; }
            set
            {
                if (_isRemember == value) return;
                _isRemember = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 账号文本框错误提示(请输入账号、请输入手机号)
        /// </summary>
        public string UserNameError
        {
            get { return _userNameError; }
            set
            {
                // This setter has no equality check, so assigning the same message still raises
                // PropertyChanged; PasswordError behaves the same way.
                _userNameError = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 密码框错误提示(请输入密码)
        /// </summary>
        public string PasswordError
        {
            get { return _passwordError; }
            set
            {
                _passwordError = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 登录操作按钮下方的错误提示
        /// </summary>
        public string CommonError
        {
            get { return _commonError; }
            set
            {
                if (string.Equals(_commonError, value)) return;
                _commonError = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 查询到可用平台后赋值
        /// </summary>
        public List<LoginPlatform> PlatformList
        {
            get { return _platformList; }
            set
            {
                if (Equals(_platformList, value)) return;
                _platformList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 手机登录成功获取到用户列表后赋值
        /// </summary>
        public List<User7Org> User7TopOrgList
        {
            get { return _user7TopOrgList; }
            set
            {
                if (Equals(_user7TopOrgList, value)) return;
                _user7TopOrgList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 登录过的用户的数据
        /// </summary>
        public ObservableCollection<UserModel> LocalUsers
        {
            get { return _localUsers; }
            set
            {
                if (Equals(_localUsers, value)) return;
                _localUsers = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 登录窗口状态
        /// </summary>
        public LoginState LoginState
        {
            get { return _loginState; }
            set
            {
                // Equal values are ignored, so the visual state switch and the notification only
                // fire on a real transition.
                if (_loginState == value) return;
                _loginState = value;
                OnLoginStateChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 登录窗口状态改变后选择窗体状态
        /// </summary>
        private void OnLoginStateChanged()
        {
            // The enum member name is used as the visual state name: for example, LoginState.登录中
            // selects the state named 登录中 under root. Passing false switches states without
            // transition animations.
            VisualStateManager.GoToElementState(root, LoginState.ToString(), false);
        }

        /// <summary>
        /// 找回密码命令
        /// </summary>
        public ICommand ForgotCommand
        {
            // Each read of this property builds a new DelegateCommand, and every command property
            // in this window does the same.
            get
            {
                return new DelegateCommand(() =>
                {
                    // A missing AppUrls or FindPasswordUrl gives null. Null or empty is logged and
                    // replaced by about:blank, so the browser still opens.
                    string url = App.AppUrls?.FindPasswordUrl?.ToString();
                    if (string.IsNullOrEmpty(url)) Log.Info("找回密码地址为空,将打开空白页");
                    Utils.OpenBrowser(string.IsNullOrEmpty(url) ? "about:blank" : url);
                });
            }
        }

        /// <summary>
        /// 注册命令
        /// </summary>
        public ICommand RegisterCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    Utils.OpenBrowser("http://www.platform.example/index.php?r=portal/register/index");
                });
            }
        }

        /// <summary>
        /// 切换账号的命令
        /// </summary>
        public ICommand SelectUserCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Assigning UserName already runs OnUserNameChanged against the local list;
                    // the lines after it then apply the selected entry's remembered password and
                    // flag directly.
                    UserModel user = userNameCombobox.SelectedItem as UserModel;
                    userNameCombobox.IsDropDownOpen = false;
                    UserName = user.LoginName;
                    passwordBox.Password = user.IsRemember ? user.Password : "";
                    IsRemember = user.IsRemember;
                    userNameTextBox.Focus();
                    // Places the caret after the last character: a 5-character name gives
                    // SelectionStart 5, and a null name gives 0.
                    userNameTextBox.SelectionStart = UserName == null ? 0 : UserName.Length;
                });
            }
        }

        /// <summary>
        /// 删除用户的命令
        /// </summary>
        public ICommand DeleteUserCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    UserModel selectItem = userNameCombobox.SelectedItem as UserModel;
                    UserService.Instance.DeletUserAsync(selectItem);
                    // Only when the deleted entry matches the account being edited are the
                    // account, the password box and IsRemember cleared; deleting other entries
                    // leaves the form as it is.
                    if (string.Equals(selectItem.LoginName, UserName))
                    {
                        UserName = "";
                        passwordBox.Password = "";
                        IsRemember = false;
                    }
                });
            }
        }

        /// <summary>
        /// 登录命令
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Each attempt gets a fresh token source, so a cancel aimed at an earlier
                    // attempt does not affect this one.
                    _cts = new CancellationTokenSource();
                    CommonError = "";

                    // 空值验证
                    if (string.IsNullOrEmpty(UserName))
                    {
                        UserNameError = "请输入账号后再登录";
                        return;
                    }
                    string password = passwordBox.Password;
                    if (string.IsNullOrEmpty(password))
                    {
                        PasswordError = "请输入密码";
                        return;
                    }

                    // 登录
                    UserName = UserName.Trim();
                    LoginState = LoginState.登录中;
                    try
                    {
                        PlatformList = await UserService.Instance.QueryPlatformAsync(UserName, _cts.Token);
                        _cts.Token.ThrowIfCancellationRequested(); // 请求平台结束后判断是否已经取消

                        // Zero platforms returns to the login view with a retry message. More than
                        // one fills platformListBox, shows the chooser with the first entry
                        // preselected and leaves the rest to PlatformLoginCommand. Exactly one
                        // logs in directly.
                        if (PlatformList.Count == 0)
                        {
                            CommonError = "未查询到平台信息，请重试";
                            LoginState = LoginState.登录界面;
                            return;
                        }
                        if (PlatformList.Count > 1)
                        {
                            platformListBox.ItemsSource = PlatformList;
                            LoginState = LoginState.平台选择界面;
                            platformListBox.SelectedIndex = 0;
                            return;
                        }
                        await _DoLoginAsync(UserName, password, PlatformList[0]);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                        // Because && binds tighter than ||, this reads as (a cancellation
                        // requested through _cts) or a LoginException, and both go to
                        // _HandleException. Any other exception, including a cancellation that was
                        // not requested through _cts, tries offline login with the same
                        // credentials.
                        if (ex is OperationCanceledException && _cts.IsCancellationRequested || ex is LoginException)
                            _HandleException(ex);
                        else await _OfflineLoginAsync(UserName, password);
                    }
                });
            }
        }

        /// <summary>
        /// Offline fallback, reached when the online request fails in other ways. It uses the
        /// current _cts token. On success it stores the user, makes it CurrentUser and closes the
        /// window like the online path, but it does not load textbooks or net disk info.
        /// </summary>
        private async Task _OfflineLoginAsync(string userName, string password)
        {
            Log.Info("离线登录" + userName);
            try
            {
                UserModel user = await UserService.Instance.OfflineLoginAsync(userName, password, _cts.Token);
                UserService.Instance.InsertUserAsync(user);
                UserService.Instance.CurrentUser = user;
                Close();
            }
            catch (Exception ex)
            {
                LoginState = LoginState.登录界面;
                Log.Info("离线登录失败：" + ex.ToString());
                if (ex is LoginException le)
                {
                    // Code 000002 adds to LockController's error count and shows under the
                    // password box; other LoginException codes and non-login exceptions show their
                    // message below the buttons.
                    if (le.Code == "000002")
                    {
                        LockController.AddErrorCount();
                        PasswordError = le.Message;
                    }
                    else
                        CommonError = le.Message;
                }
                else
                    CommonError = ex.Message;
            }
        }

        /// <summary>
        /// 多学校选择学校后调用的命令(教师多学校选择学校界面使用)
        /// </summary>
        public ICommand SchoolSelectCommand
        {
            get
            {
                return new DelegateCommand<User7Org>(org =>
                {
                    // Writes the chosen school onto the user saved by the multi-school handler,
                    // switches back to the waiting state, and calls Set on
                    // UserService.SchoolReset.
                    _multiSchoolUser.Orgaid = org.OrgId;
                    _multiSchoolUser.Organame = org.OrgName;

                    LoginState = LoginState.登录中;
                    UserService.SchoolReset.Set();
                });
            }
        }

        /// <summary>
        /// 平台选择界面按钮登录命令
        /// </summary>
        public ICommand PlatformLoginCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Reuses the account and the password box from the login view and casts the
                    // selected list item to LoginPlatform. Errors are routed the same way as in
                    // LoginCommand, but this command does not log them first.
                    LoginState = LoginState.登录中;
                    _cts = new CancellationTokenSource();
                    object item = platformListBox.SelectedItem;
                    try
                    {
                        await _DoLoginAsync(UserName, passwordBox.Password, (LoginPlatform)item);
                    }
                    catch (Exception ex)
                    {
                        if (ex is OperationCanceledException && _cts.IsCancellationRequested || ex is LoginException)
                            _HandleException(ex);
                        else await _OfflineLoginAsync(UserName, passwordBox.Password);
                    }
                });
            }
        }

        /// <summary>
        /// 等待界面取消按钮登录命令
        /// </summary>
        public ICommand CancelLoginCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // This only requests cancellation. When the running login surfaces it as an
                    // OperationCanceledException, the catch sends it to _HandleException, which
                    // returns to the login view.
                    _cts?.Cancel();
                });
            }
        }

        /// <summary>
        /// 关闭窗口命令
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    _cts?.Cancel();
                    // When App.IsForceLogin is set, closing this window shuts the whole
                    // application down instead of just closing the window.
                    if (App.IsForceLogin) Application.Current.Shutdown();
                    else Close();
                });
            }
        }

        public LoginWindow()
        {
            InitializeComponent();
            // Keeps the collection reference that the service returns here; LoginWindow_Loaded
            // reads Count from this same reference after LoadLocalUsersAsync.
            LocalUsers = UserService.Instance.LocalUsers;
            DataContext = this;

            Closing += LoginWindow_Closing;
            Loaded += LoginWindow_Loaded;
            PreviewKeyDown += LoginWindow_PreviewKeyDown;

            // 约定存在多个学校
            GlobalEvent.On<UserModel>("存在多个学校", user =>
            {
                // The multi-school handler keeps the user for SchoolSelectCommand, keeps only top
                // orgs whose OrgType equals the fixed value, and shows the school chooser.
                _multiSchoolUser = user; // 保存值
                User7TopOrgList = user.User7.UserTopOrgList.FindAll(o => o.OrgType == "2"); // 筛选学校
                LoginState = LoginState.学校选择界面;
            });
        }

        private void LoginWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter triggers a login only in the login view, so it does nothing while waiting or
            // while the platform or school chooser is shown.
            if (LoginState == LoginState.登录界面 && e.Key == Key.Return)
                LoginCommand.Execute(null);
        }

        /// <summary>
        /// 当账号改变后，尝试匹配之前登录过的账户。匹配上就使用之前保存的数据，否则清空其他信息
        /// </summary>
        private void OnUserNameChanged(object s, object ss)
        {
            // Matching is exact and ordinal on LoginName. A match selects that entry in the combo
            // and restores its password only if it was remembered; no match clears the password
            // and IsRemember.
            UserModel localUser = LocalUsers.FirstOrDefault(l => string.Equals(l.LoginName, UserName));
            if (localUser != null)
            {
                userNameCombobox.SelectedItem = localUser;
                passwordBox.Password = localUser.IsRemember ? localUser.Password : "";
                IsRemember = localUser.IsRemember;
            }
            else
            {
                passwordBox.Password = "";
                IsRemember = false;
            }
        }

        /// <summary>
        /// 窗口加载完成后显示第一个用户信息
        /// </summary>
        private async void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // LockController.Init runs before local users load. The first stored user, if any,
            // fills the form, and setting UserName also triggers the local-user match.
            LockController.Init();
            await UserService.Instance.LoadLocalUsersAsync();
            if (LocalUsers.Count > 0)
            {
                UserModel user = LocalUsers.First();
                userNameCombobox.SelectedIndex = 0;
                UserName = user.LoginName;
                passwordBox.Password = user.IsRemember ? user.Password : "";
                IsRemember = user.IsRemember;
            }
        }

        /// <summary>
        /// 窗口关闭时取消之前的登录请求
        /// </summary>
        private void LoginWindow_Closing(object sender, CancelEventArgs e)
        {
            GlobalEvent.Un("存在多个学校", this);
            _cts?.Cancel();
        }

        private async Task _DoLoginAsync(string userName, string password, LoginPlatform platform)
        {
            // Failures are thrown to the caller's catch; everything after this line runs only for
            // a successful online login.
            UserModel user = await UserService.Instance.LoginAsync(userName, password, platform, _cts.Token);
            // The password is read from the box rather than from the password parameter, and it is
            // kept only when IsRemember is on.
            user.Password = IsRemember ? passwordBox.Password : ""; // 保存密码
            user.IsRemember = IsRemember; // 记住密码
            user.LoginName = userName; // 保存账号(教师账号是人员手机号,学生账号是学生的stuid) 

            user.SessionTicks = DateTime.Now.Ticks;
            // 加载教材、文件夹，发送日志
            var tasks = user.LoadTextBookAsync(_cts.Token);
            // Textbooks and net disk info load concurrently on the same token; WhenAll waits for
            // both and rethrows if either fails.
            var tasks2 = user.SetNetDiskInfo(_cts.Token);
            await Task.WhenAll(tasks, tasks2);
            HttpFunctions.ReportUser(user, _cts.Token);

            // 智慧课堂(此判断需要放在日志之后)
            if (user.LoginPlatform.LoginPlatformCode == "210100" && !user.HasPay)
            {
                LoginState = LoginState.登录界面;
                Singleton<InfoWindow>.Instance.InfoText = "请到平台下载更新\r\n点确定后跳转到平台地址";
                Singleton<InfoWindow>.Instance.OKText = "确定";
                Singleton<InfoWindow>.Instance.Owner = this;
                Singleton<InfoWindow>.ShowDialog();
                Utils.OpenBrowser("https://apps.store.example/app/appDetail.html?pkid=YOUR_APP_ID");
                return;
            }

            // 加入界面的列表
            LockController.ClearErrorCount();
            UserService.Instance.InsertUserAsync(user);

            // 登录成功之后就不再取消了
            UserService.Instance.CurrentUser = user;
            Close();
        }

        /// <summary>
        /// 处理异常
        /// </summary>
        private void _HandleException(Exception ex)
        {
            // Every path first returns to the login view, and a cancellation also clears
            // CurrentUser. LoginException codes 000001 and 000002 add to the lock count and show
            // under the account or password box; other codes show below the buttons, and 000100
            // also adds to the count. LoginException returns before the final warning log, while
            // network and other errors get a generic message and are logged as a warning.
            LoginState = LoginState.登录界面;
            if (ex is OperationCanceledException)
            {
                Log.Info("登录操作被取消");
                UserService.Instance.CurrentUser = null;
            }
            else if (ex is LoginException)
            {
                LoginException le = (LoginException)ex;
                if (le.Code == "000001")
                {
                    LockController.AddErrorCount();
                    UserNameError = le.Message;
                }
                else if (le.Code == "000002")
                {
                    LockController.AddErrorCount();
                    PasswordError = le.Message;
                }
                else
                    CommonError = le.Message;
                if (le.Code == "000100")
                    LockController.AddErrorCount();
                Log.Info(le.Message);
                return;
            }
            else if (ex is WebException || ex is HttpRequestException)
                CommonError = "网络错误，请重试";
            else CommonError = "未知错误，请联系管理员";
            if (!(ex is OperationCanceledException)) Log.Warning(ex.ToString());
        }

        private void userNameCombobox_DropDownClosed(object sender, EventArgs e)
        {
            // Once the account list closes, focus returns to the account text box with the caret
            // after the last character.
            userNameTextBox.Focus();
            userNameTextBox.SelectionStart = UserName == null ? 0 : UserName.Length;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
