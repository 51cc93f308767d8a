/*
 * Connects the install-ready page to its view model through DataContext, so the XAML bindings
 * resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for InstallReady.xaml
    /// </summary>
    public partial class InstallReadyView : Page
    {
        private InstallReadyViewModel viewModel;

        public InstallReadyView(InstallReadyViewModel vm)
        {
            viewModel = vm;
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
