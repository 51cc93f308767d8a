using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for ChooseDestinationView.xaml
    /// </summary>
    public partial class ChooseDestinationView : Page
    {
        private ChooseDestinationViewModel viewModel;

        /// <summary>
        /// The text block is not bound. It shows the view model's destination once here and is
        /// updated again only by the folder picker.
        /// </summary>
        public ChooseDestinationView(ChooseDestinationViewModel vm)
        {
            this.InitializeComponent();
            viewModel = vm;
            DestinationLocation.Text = vm.DestinationLocation;
        }

        private void BrowseFolders_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog();

            // Set the common open file dialog to a read only file
            dialog.EnsureReadOnly = true;

            // Folders only can be selected
            dialog.IsFolderPicker = true;
            // Only file system folders can be picked, so FileName is a path.
            dialog.AllowNonFileSystemItems = false;

            // Only selects one folder
            dialog.Multiselect = false;

            // Initial directory and title for common open file dialog
            dialog.InitialDirectory = viewModel.DestinationLocation;
            dialog.Title = "Choose Folder";

            // Check available folders, if true set the directory to the current one
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // Both copies are written because nothing binds them together. Cancelling the
                // dialog leaves both unchanged.
                DestinationLocation.Text = dialog.FileName;
                viewModel.DestinationLocation = dialog.FileName;
            }
            dialog.Dispose();
        }
    }
}
