using System.Windows;
using System.Windows.Controls;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// The resource browser of the toolbar: one tab per ResourceTabType, in its order. Each tab's
    /// view is built the first time the tab is shown and kept, so downloads survive tab changes.
    /// </summary>
    public partial class MyContainerPanel : UserControl
    {
        public MyResource myResource;
        public BoutiqueResource boutiqueResource;
        public EduCloudResource eduCloudResource;

        public MyContainerPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The user's own and boutique resources are offered only after login.
        /// </summary>
        public bool IsLogin
        {
            get { return myTab.Visibility == Visibility.Visible; }
            set
            {
                myTab.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                boutiqueTab.Visibility = myTab.Visibility;
            }
        }

        public ResourceTabType TabType
        {
            get { return (ResourceTabType)tabControl.SelectedIndex; }
            set { tabControl.SelectedIndex = (int)value; }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the lists inside the tabs bubble up here too.
            if (e.OriginalSource != tabControl)
                return;
            switch (TabType)
            {
                case ResourceTabType.MyResource:
                    if (myResource == null)
                        myTab.Content = myResource = new MyResource();
                    break;
                case ResourceTabType.QualityResource:
                    if (boutiqueResource == null)
                        boutiqueTab.Content = boutiqueResource = new BoutiqueResource();
                    break;
                case ResourceTabType.CloudResource:
                    if (eduCloudResource == null)
                        cloudTab.Content = eduCloudResource = new EduCloudResource();
                    break;
            }
        }
    }
}
