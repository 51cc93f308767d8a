using System.Windows;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for ProxyConfigView.xaml
    /// </summary>
    public partial class ProxyConfigView : Page
    {
        private ProxyConfigViewModel viewModel;

        public ProxyConfigView(ProxyConfigViewModel vm)
        {
            viewModel = vm;

            InitializeComponent(); // Initializes the xaml

            // Every binding in ProxyConfigView.xaml resolves against this view model.
            DataContext = viewModel;
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property, so it cannot be bound; each change is
        /// copied to the view model here.
        /// </summary>
        private void PasswordText_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.ProxyPassword = PasswordText.Password;
        }
    }
}
