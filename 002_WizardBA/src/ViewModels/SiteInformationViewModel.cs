/*
 * Reads the IIS sites from the machine's ApplicationHost.config and exposes them, along with the
 * chosen site's name, IP address and port. Each chosen value is written to a Burn variable whose
 * name differs from the property name. The constructor loads the sites and then calls
 * FindInstalledWebApp. That method fills the three selections through their setters, so a detected
 * site reaches both the view and the Burn variables in one pass.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Web.Administration;
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class SiteInformationViewModel: BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        /// <summary>
        /// This field is initialised before the constructor body runs, so Sites and
        /// FindInstalledWebApp both read from this single manager.
        /// </summary>
        private ServerManager serverManager = new ServerManager(Environment.SystemDirectory + @"\inetsrv\config\ApplicationHost.config");

        public SiteCollection Sites { get; set; }

        private string selectedSiteName;
        public string SelectedSiteName
        {
            get
            {
                return selectedSiteName;
            }

            set
            {
                if (this.selectedSiteName != value)
                {
                    this.selectedSiteName = value;
                    RaisePropertyChanged("SelectedSiteName");
                    // The Burn variable is named SiteName, not SelectedSiteName. The other two
                    // setters also map to different names: IpAddress and AssignedPort.
                    Model.SetBurnVariable("SiteName", value);
                }
            }
        }

        private string selectedSiteIP;
        public string SelectedSiteIP
        {
            get
            {
                return selectedSiteIP;
            }

            set
            {
                if (this.selectedSiteIP != value)
                {
                    this.selectedSiteIP = value;
                    RaisePropertyChanged("SelectedSiteIP");
                    Model.SetBurnVariable("IpAddress", value);
                }
            }
        }

        private string selectedSitePort;
        public string SelectedSitePort
        {
            get
            {
                return selectedSitePort;
            }

            set
            {
                if (this.selectedSitePort != value)
                {
                    this.selectedSitePort = value;
                    RaisePropertyChanged("SelectedSitePort");
                    Model.SetBurnVariable("AssignedPort", value);
                }
            }
        }

        public SiteInformationViewModel(BootstrapperApplicationModel model)
        {
            Model = model;
            // If reading the sites fails, the error is logged and Sites stays null. An installed
            // SensorView's site is selected, so a modify keeps it.
            try
            {
                this.Sites = serverManager.Sites;
                FindInstalledWebApp();
            }
            catch (Exception e)
            {
                this.Model.LogMessage(LogLevel.Standard, e.ToString());
            }
        }

        /// <summary>
        /// Looks through every application of every site for the application pool named
        /// SensorViewAppPool.
        /// </summary>
        public void FindInstalledWebApp()
        {
            Model.LogMessage(LogLevel.Standard, "Accessing IIS server");
            foreach (var site in serverManager.Sites)
            {
                foreach (var application in site.Applications)
                {
                    Model.LogMessage(LogLevel.Standard, string.Format("ApplicationPool Name: {0}", application.ApplicationPoolName));
                    // The comparison is ordinal and case-sensitive, so a pool whose name differs
                    // only in case does not match.
                    if (application.ApplicationPoolName.Equals("SensorViewAppPool"))
                    {
                        SelectedSiteName = site.Name;
                        SelectedSiteIP = site.Bindings[0].EndPoint.Address.ToString();
                        SelectedSitePort = site.Bindings[0].EndPoint.Port.ToString();
                        // This exits only the inner loop over applications, so later sites are
                        // still scanned. If several sites match, the last one sets the selection.
                        break;
                    }
                }
            }
        }
    }
}
