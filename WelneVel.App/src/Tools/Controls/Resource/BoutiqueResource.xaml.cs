/*
 * The control creates its view model, sets it as the data context, and loads data when Loaded
 * fires. Tree selection, open, cancel and the paging buttons all forward to the view model. For
 * paging, a new query is issued only when TurnPage reports that the page moved.
 */
using System.Windows;
using System.Windows.Controls;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Tools.Controls.Resource.Model;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// Interaction logic for BoutiqueResource.xaml
    /// </summary>
    public partial class BoutiqueResource : UserControl
    {
        public BoutiqueResourceVM vm;

        public BoutiqueResource()
        {
            InitializeComponent();
            vm = new BoutiqueResourceVM(this);
            this.DataContext = vm;
            // Loaded fires again each time the control re-enters the visual tree, so LoadData can
            // run more than once.
            this.Loaded += MyResource_Loaded;
        }

        private void MyResource_Loaded(object sender, RoutedEventArgs e)
        {
            vm.LoadData();
        }

        private void treeView_Selected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up from the TreeViewItem, which is the original source.
            TreeViewItem item= e.OriginalSource as TreeViewItem;
            
            // If the item's data is not a Chapter, SelectedChapter becomes null.
            vm.SelectedChapter = item.DataContext as Chapter;
        }

        private void treeView_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Each button's data context is the resource row it belongs to.
            vm.StartDownLoadAsync((sender as FrameworkElement).DataContext as ExcellentResModel);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            vm.CancelDownLoad((sender as FrameworkElement).DataContext as ExcellentResModel);
        }

        private void PagePre_Click(object sender, RoutedEventArgs e)
        {
            // A query runs only when TurnPage returns true, so a failed page turn sends no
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
