/*
 * Binds the finish page to its view model and forwards the launch check box and the link click to
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for InstallFinish.xaml
    /// </summary>
    public partial class InstallFinishView : Page
    {
        public InstallFinishViewModel viewModel;
     
        public InstallFinishView(InstallFinishViewModel vm)
        {
            InitializeComponent();
            viewModel = vm;
            DataContext = viewModel;
        }

        private void LaunchSensorView_Checked(object sender, RoutedEventArgs e)
        {
            // Comparing with true turns the nullable IsChecked into a plain bool, and an
            // indeterminate null counts as false.
            bool launch = LaunchSensorViewCheckBox.IsChecked == true;
            viewModel?.SetLaunchSensorView(launch);
        }

        private void Url_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(viewModel?.UrlReference);
        }
    }
}
