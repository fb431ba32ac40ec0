/*
 * Code-behind for a WPF user control that delegates its work to an EduCloudResourceVM it creates
 * and binds as DataContext. Loading the control triggers the first data load, picking a tree item
 * stores the chapter on the view model, and the paging buttons re-query resources only when
 * TurnPage accepts the move.
 */
using IntelligentClass.Core.Config;
using System.Windows;
using System.Windows.Controls;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// EduCloudResource.xaml 的交互逻辑
    /// </summary>

    public partial class EduCloudResource : UserControl
    {
        private EduCloudResourceVM vm;

        public EduCloudResource()
        {
            InitializeComponent();
            // The view model receives this control and becomes the DataContext before Loaded
            // fires, so bindings resolve against it the first time the control is shown.
            vm = new EduCloudResourceVM(this);
            this.DataContext = vm;
            this.Loaded += EduCloudResource_Loaded;
            this.Unloaded += EduCloudResource_Unloaded;
        }

        /// <summary>
        /// 主界面首次启动完成
        /// </summary>
        void EduCloudResource_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded each time the control enters a visual tree, so LoadData runs again
            // on every reattach, not just once.
            vm.LoadData();
        }
        void EduCloudResource_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void treeView_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                //e.OriginalSource为TreeViewItem的TreeViewItem
            vm.SelectedChapter = tvi.DataContext as Chapter;
            // The chosen chapter comes from the selected item's DataContext; its id is written to
            // configuration only while no user is logged in.
            var cid = vm.SelectedChapter.ChapterId;
            if (!UserService.Instance.IsLogin)
            {
                CustomConfiguration.LastChapterIdNotLogin = cid;
            }
        }

        private void PagePre_Click(object sender, RoutedEventArgs e)
        {
            // TurnPage gets the page offset (-1 here, 1 in PageNext_Click), and QueryResources
            // runs only when it returns true.
            if (vm.TurnPage(-1))
                vm.QueryResources();
        }

        private void PageNext_Click(object sender, RoutedEventArgs e)
        {
            if (vm.TurnPage(1))
                vm.QueryResources();
        }
    }
}
