using System.Windows.Controls;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : Page
    {
        public WelcomeView()
        {
            InitializeComponent(); // Initializes the xaml
        }
    }
}
