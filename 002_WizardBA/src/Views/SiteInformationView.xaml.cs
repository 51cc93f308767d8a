/*
 * Lists IIS sites for selection, one row per binding, showing the site name, IP address and port
 * as text. The rows are built once in the constructor from the view model's Sites. Selecting a row
 * copies its three values back into the view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WizardBA.ViewModels;

namespace WizardBA.Views
{
    /// <summary>
    /// Interaction logic for SiteInformationView.xaml
    /// </summary>
    public partial class SiteInformationView : Page
    {
        private SiteInformationViewModel viewModel;

        /// <summary>
        /// One entry per binding, so a site with bindings on two ports shows as two rows with the
        /// same name.
        /// </summary>
        public List<SitesListItem> SitesList;
        public class SitesListItem
        {
            public string SiteName { get; set; }
            public string IP { get; set; }
            public string Port { get; set; }
        }

        public SiteInformationView(SiteInformationViewModel vm)
        {
            InitializeComponent(); // Initializes the xaml
            viewModel = vm;

            DataContext = viewModel;

            SitesList = new List<SitesListItem>();
            foreach (Microsoft.Web.Administration.Site s in viewModel.Sites)
            {
                foreach (Microsoft.Web.Administration.Binding b in s.Bindings)
                {
                    // A binding with no endpoint is logged as an error and left out; the rest of
                    // the list is still built.
                    if (b.EndPoint == null)
                    {
                        viewModel.Model.LogMessage(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "binding.EndPoint is NULL in site \"" + s.Name + "\" with binding host \"" + b.Host + "\"");
                        continue;
                    }

                    string ip = b.EndPoint.Address.ToString();
                    string port = b.EndPoint.Port.ToString();

                    SitesList.Add(new SitesListItem() { SiteName = s.Name, IP = ip, Port = port });
                }
            }
            LBSitesList.ItemsSource = SitesList;

            // SiteConfig is given the same view model as the page, set explicitly after the list
            // is filled.
            SiteConfig.DataContext = viewModel;
        }

        private void LBSitesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the chosen row's name, IP and port into the view model for the rest of the
            // wizard. A cleared selection keeps the last choice.
            SitesListItem site = (SitesListItem)LBSitesList.SelectedItem;
            if (site == null)
            {
                return;
            }
            viewModel.SelectedSiteName = site.SiteName;
            viewModel.SelectedSiteIP = site.IP;
            viewModel.SelectedSitePort = site.Port;
        }
    }
}
