/*
 * Holds the progress page state: the percentage, the install mode and the sentence describing the
 * running action. SetApplyingActionText rebuilds that sentence from Mode and the model's package
 * text, so Mode must be set before it is called. Until then the page shows the fixed install
 * wording.
 */
using Prism.Events;
using Prism.Mvvm;
using System.ComponentModel;
using System.Windows.Threading;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class ProgressViewModel : BindableBase, INotifyPropertyChanged
    {
        BootstrapperApplicationModel Model;
        private int progressPercentage;
        private InstallViewModel.InstallMode mode;
        /// <summary>
        /// Shown until SetApplyingActionText runs, whatever the mode.
        /// </summary>
        private string applyingActionText = "The Installation Wizard is installing SensorView";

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
                    this.RaisePropertyChanged("Mode");
                }
            }
        }

        public string ApplyingActionText
        {
            get { return this.applyingActionText; }
            set
            {
                if (this.applyingActionText != value)
                {
                    this.applyingActionText = value;
                    this.RaisePropertyChanged("ApplyingActionText");
                }
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return this.progressPercentage;
            }
            set
            {
                if (this.progressPercentage != value)
                {
                    // Stored as given; bindings are notified only when the number changes.
                    this.progressPercentage = value;
                    this.RaisePropertyChanged("ProgressPercentage");
                }
            }
        }

        /// <summary>
        /// For Repair the result reads "The Installation Wizard is repairing ", then the package
        /// text and a period. A mode outside the four cases leaves the verb out.
        /// </summary>
        public void SetApplyingActionText()
        {
            string str = "The Installation Wizard is ";
            switch (Mode)
            {
                case InstallViewModel.InstallMode.Install:
                    str += "installing ";
                    break;
                case InstallViewModel.InstallMode.Modify:
                    str += "modifying ";
                    break;
                case InstallViewModel.InstallMode.Remove:
                    str += "removing ";
                    break;
                case InstallViewModel.InstallMode.Repair:
                    str += "repairing ";
                    break;
            }
            str += Model.GetTextOfPackagesInstalling();
            ApplyingActionText = str + ".";
        }

        public ProgressViewModel(BootstrapperApplicationModel model)
        {
            Model = model;
        }
    }
}
