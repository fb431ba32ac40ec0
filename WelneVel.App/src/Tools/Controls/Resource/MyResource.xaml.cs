/*
 * Code-behind of the my-resources view. It hands itself to a MyResourceVM, makes that the
 * DataContext, and forwards tree selection, open, cancel and paging clicks to it.
 */
using System.Windows;
using System.Windows.Controls;
using WelneVel.App.Modules.User.Model;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// 我的资源：the user's own resources of the chosen chapter, downloaded to the board on open.
    /// </summary>
    public partial class MyResource : UserControl
    {
        public MyResourceVM vm;

        public MyResource()
        {
            InitializeComponent();
            vm = new MyResourceVM(this);
            this.DataContext = vm;
            // Every Loaded reloads the list, as the other resource views do.
            this.Loaded += MyResource_Loaded;
        }

        private void MyResource_Loaded(object sender, RoutedEventArgs e)
        {
            vm.LoadData();
        }

        private void treeView_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            // OriginalSource is the TreeViewItem that raised Selected, and its DataContext is the
            // chapter it shows.
            vm.SelectedChapter = item.DataContext as Chapter;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button inherits the row's ResourceModel as DataContext, which identifies
            // the resource to fetch.
            vm.StartDownLoadAsync((sender as FrameworkElement).DataContext as ResourceModel);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            vm.CancelDownLoad((sender as FrameworkElement).DataContext as ResourceModel);
        }

        private void PagePre_Click(object sender, RoutedEventArgs e)
        {
            // QueryResources runs only when TurnPage returns true, so a refused page turn sends no
            // request.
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
