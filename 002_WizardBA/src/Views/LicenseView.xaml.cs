using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Page
    {
        public LicenseViewModel viewModel;

        public LicenseView(LicenseViewModel vm)
        {
            this.InitializeComponent();
            viewModel = vm;

            // The resource name is namespace, folder and file name. Renaming the file or changing
            // the default namespace makes the stream null, and loading then fails.
            using (Stream ts = Assembly.GetExecutingAssembly().GetManifestResourceStream("WizardBA.Resources.SensorView_EULA_License.txt"))
            {
                // Load the text from the EULA manifest resource file 
                TextRange textRange = new TextRange(LicenseText.ContentStart, LicenseText.ContentEnd);
                // Loaded as plain text into the empty document.
                textRange.Load(ts, DataFormats.Text);
            }
        }

        // Prints the EULA
        private void PrintEULA_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var printDialog = new PrintDialog();
            var result = printDialog.ShowDialog();
           
            if (result == true)
            {   
                // Sets up the licence text to get printed in the print dialog
                LicenseText.ColumnGap = 0;
                // One column as wide as the printable area. The change stays on the document after
                // printing, so the on-screen layout changes too.
                LicenseText.ColumnWidth = printDialog.PrintableAreaWidth;

                // Print and make sure the get printed to the printable area
                IDocumentPaginatorSource idpSource = LicenseText;
                printDialog.PrintDocument(idpSource.DocumentPaginator, "Print EULA");
            }
        }

        /// <summary>
        /// Decline is checked in XAML, so this fires during InitializeComponent before viewModel is
        /// set. The null check skips that first call.
        /// </summary>
        private void DeclineEULA_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel?.SetEULA(false);
        }

        private void AcceptEULA_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel?.SetEULA(true);

        }
    }
}
