/*
 * Turns the modify and remove choices on the welcome page into install modes passed straight to
 * the view model.
 */
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for ModifyWelcomeView.xaml
    /// </summary>
    public partial class ModifyWelcomeView : Page
    {
        public ModifyWelcomeViewModel viewModel;

        public ModifyWelcomeView(ModifyWelcomeViewModel vm)
        {
            // The view model is stored before InitializeComponent, so a Checked event raised while
            // the XAML loads already reaches it.
            viewModel = vm;
            this.InitializeComponent();
            DataContext = viewModel;
        }

        private void Modify_Update_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel?.SetMode(InstallViewModel.InstallMode.Modify);
        }

        private void Remove_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel?.SetMode(InstallViewModel.InstallMode.Remove);
        }
    }
}
