/*
 * Supplies the command behind the user panel's switch-account button. The command closes the
 * hosting context menu, clears the current user and shows the login window. When App.IsForceLogin
 * is set, it first refuses while an EditorWindow or ToolWindow instance exists, and otherwise
 * hides the tray icon and main window before the switch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using System.Net.Http.Headers;
using System.Net.Http;
using WelneVel.CommonUtils;
using WelneVel.App.Modules.User.View;
using WelneVel.App.Modules.Edit.View;

namespace WelneVel.App.Modules.User.Controls
{
    /// <summary>
    /// UserControlPanel.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlPanel : UserControl
    {
        /// <summary>
        ///     切换用户
        /// </summary>
        public ICommand ChangeUserCommand
        {
            get
            {
                return new DelegateCommand<Button>(btn =>
                {
                    // Expects the button to sit inside a ContextMenu. The menu is closed before
                    // any check, so it does not stay open over the info dialog.
                    var parentMenu = btn.FindAnchestor<ContextMenu>();
                    parentMenu.IsOpen = false;
                    if (App.IsForceLogin)
                    {
                        // Each blocking check shows InfoWindow owned by this control's window and
                        // returns before the user is cleared.
                        if (Singleton<EditorWindow>.HasInstance)
                        {
                            Singleton<InfoWindow>.Instance.InfoText = "请先关闭编辑窗口再切换登录";
                            Singleton<InfoWindow>.Instance.Owner = Window.GetWindow(this);
                            Singleton<InfoWindow>.ShowDialog();
                            return;
                        }
                        if (Singleton<Tools.ToolWindow>.HasInstance)
                        {
                            Singleton<InfoWindow>.Instance.InfoText = "请先关闭工具窗口再切换登录";
                            Singleton<InfoWindow>.Instance.Owner = Window.GetWindow(this);
                            Singleton<InfoWindow>.ShowDialog();
                            return;
                        }
                        TrayIt.Hide();
                        Singleton<MainWindow>.Instance.Hide();
                    }
                    // Without forced login the main window stays visible, and only the current
                    // user is cleared before the login window is shown.
                    UserService.Instance.CurrentUser = null;
                    Singleton<LoginWindow>.Show();
                    BehaviorManager.Track("切换账号");
                });
            }
        }

        public UserControlPanel()
        {
            InitializeComponent();
        }
    }
}
