/*
 * Builds the tree on the feature selection page from one root node and child nodes for the
 * optional features, all sharing the page's view model. The root is selected once the tree has
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for FeatureSelection.xaml
    /// </summary>
    public partial class FeatureSelectionView : Page
    {
        public FeatureSelectionViewModel viewModel;

        public FeatureSelectionView(FeatureSelectionViewModel vm)
        {
            this.InitializeComponent();
            viewModel = vm;
            // This title must match the case label in FeatureItem.IsChecked that keeps the root
            // checked.
            FeatureItem rootItem = new FeatureItem(vm)
            {
                Title = "SensorView",
                Description = "Installs SensorView software to configure and maintain your Jalrotra Controls network."
            };

            rootItem.Items.Add(new FeatureItem(vm)
            {
                Title = "Commissioning Tool",
                Description = "Installs Commissioning Tool. Used to aid in commissioning a network."
            });

            rootItem.Items.Add(new FeatureItem(vm)
            {
                Title = "Plugins",
                Description = "Hosting service that runs BACnet, VirtualWallPod, and nLight GreenScreen components. Note that GreenScreen plugin requires additional setup."
            });

            // This is the same OfflineInstall test that FeatureItem uses. The Transporter node
            // exists only when the variable is "0", so an offline install shows two children
            // instead of three.
            if (viewModel.Model.GetBurnVariable("OfflineInstall") == "0")
            {
                rootItem.Items.Add(new FeatureItem(vm)
                {
                    Title = "Transporter",
                    Description = "Installs Transporter application. The app enables SensorView to connect to nECYs on a loopback address when using the remote connection service."
                });
            }
            
            FeatureTree.Items.Add(rootItem);
        }

        /// <summary>
        /// Item containers exist only after the tree has generated them, which is why selection
        /// waits for Loaded. Index 0 is the single root node.
        /// </summary>
        private void FeatureTree_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the default feature
            ((TreeViewItem)FeatureTree.ItemContainerGenerator.ContainerFromIndex(0)).IsSelected = true;
        }
    }
}
