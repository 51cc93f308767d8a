/*
 * Backs the welcome page for the Modify, Repair and Remove choices: it holds the selected mode,
 * the update and transporter channels and a transporter flag. A mode change is published as
 * InstallModeChangedEvent carrying the mode's int value, so other parts of the wizard can follow
 * it. Channel changes go to the same Burn variables that InstallReadyViewModel writes. The offline
 * checks read the OfflineInstall variable on every get.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class ModifyWelcomeViewModel : BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        private InstallViewModel.InstallMode mode;
        private string modifyUpdateChannel = "Stable";
        private string transporterChannel = "Stable";
        private bool transporterFeatureFlag = true;
        private IEventAggregator _ea;

        public InstallViewModel.InstallMode Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                if (this.mode != value)
                {
                    this.mode = value;
                    // The enum is sent as an int, so subscribers must cast it back. Nothing is
                    // sent when the mode is unchanged, including a first set to the enum's default
                    // value.
                    _ea.GetEvent<InstallModeChangedEvent>().Publish((int)Mode);
                    this.RaisePropertyChanged("Mode");
                }
            }
        }

        public string ModifyUpdateChannel
        {
            get { return modifyUpdateChannel; }
            set
            {
                if (modifyUpdateChannel != value)
                {
                    modifyUpdateChannel = value;
                    RaisePropertyChanged("ModifyUpdateChannel");
                    // Shares the UpdateChannel Burn variable with InstallReadyViewModel; the
                    // "Stable" default reaches Burn only after a change.
                    Model.SetBurnVariable("UpdateChannel", modifyUpdateChannel);
                }
            }
        }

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
            // Only the exact string "1" means offline; an unset variable counts as online.
            get { return Model.GetBurnVariable("OfflineInstall") != "1"; }
        }

        public bool OfflineInstaller
        {
            get { return Model.GetBurnVariable("OfflineInstall") == "1"; }
        }

        /// <summary>
        /// A method form of the Mode setter; it publishes the same event.
        /// </summary>
        public void SetMode(InstallViewModel.InstallMode value)
        {
            Mode = value;
        }

        public DelegateCommand SendAgreementCommand { get; private set; }

        public ModifyWelcomeViewModel(BootstrapperApplicationModel model)
        {
            Model = model;
            _ea = model.Aggregator;
        }
    }
}
