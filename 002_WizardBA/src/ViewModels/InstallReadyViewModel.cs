/*
 * Backs the ready-to-install page. Two update channels each default to "Stable" and, when changed,
 * are written to their Burn variables UpdateChannel and TransporterChannel. A transporter flag is
 * kept only in the view model, and two read-only properties report whether the bundle is an
 * offline installer.
 */
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class InstallReadyViewModel : BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        /// <summary>
        /// This class never writes the "Stable" default to Burn; the variable is set only when the
        /// channel changes. ModifyWelcomeViewModel also writes UpdateChannel, so Burn holds
        /// whichever value was set last.
        /// </summary>
        private string installUpdateChannel = "Stable";
        public string InstallUpdateChannel
        {
            get { return installUpdateChannel;}
            set
            {
                if (installUpdateChannel != value)
                {
                    installUpdateChannel = value;
                    RaisePropertyChanged("InstallUpdateChannel");
                    Model.SetBurnVariable("UpdateChannel", installUpdateChannel);
                }
            }
        }

        private string transporterChannel = "Stable";
        public string TransporterChannel
        {
            get { return transporterChannel; }
            set
            {
                if (transporterChannel != value)
                {
                    transporterChannel = value;
                    RaisePropertyChanged("TransporterChannel");
                    Model.SetBurnVariable("TransporterChannel", transporterChannel);
                }
            }
        }

        private bool transporterFeatureFlag = true;
        public bool TransporterFeatureFlag
        {
            get { return transporterFeatureFlag; }
            set
            {
                if (transporterFeatureFlag != value)
                {
                    transporterFeatureFlag = value;
                    this.RaisePropertyChanged("TransporterFeatureFlag");
                }
            }
        }

        public bool OnlineInstaller
        {
            // Read from Burn on every get, and only the exact string "1" counts as offline, so an
            // unset or other value makes this true. Neither property raises change notification.
            get { return Model.GetBurnVariable("OfflineInstall") != "1"; }
        }

        public bool OfflineInstaller
        {
            get { return Model.GetBurnVariable("OfflineInstall") == "1"; }
        }

        public InstallReadyViewModel(BootstrapperApplicationModel model)
        {
            Model = model;            
        }


    }
}
