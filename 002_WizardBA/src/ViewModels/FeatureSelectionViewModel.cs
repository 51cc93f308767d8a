/*
 * Holds three feature flags as strings and mirrors each one into its own Burn variable:
 * EnableCommissioning, EnablePlugins and EnableTransporter. Every flag starts as "1", and the
 * constructor pushes those defaults to Burn. After that, a setter writes to Burn only when the
 * bound value actually changes.
 */
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class FeatureSelectionViewModel : BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        /// <summary>
        /// Kept as strings because the value goes to SetBurnVariable unchanged. Setting the same
        /// string again neither notifies bindings nor writes to Burn.
        /// </summary>
        private string commissioningSelected = "1";
        public string CommissioningSelected
        {
            get { return commissioningSelected; }
            set
            {
                if (commissioningSelected != value)
                {
                    commissioningSelected = value;
                    RaisePropertyChanged("CommissioningSelected");
                    Model.SetBurnVariable("EnableCommissioning", commissioningSelected);
                }
            }
        }

        private string pluginsSelected = "1";
        public string PluginsSelected
        {
            get { return pluginsSelected; }
            set
            {
                if (pluginsSelected != value)
                {
                    pluginsSelected = value;
                    RaisePropertyChanged("PluginsSelected");
                    Model.SetBurnVariable("EnablePlugins", pluginsSelected);
                }
            }
        }

        private string transporterSelected = "1";
        public string TransporterSelected
        {
            get { return transporterSelected; }
            set
            {
                if (transporterSelected != value)
                {
                    transporterSelected = value;
                    RaisePropertyChanged("TransporterSelected");
                    Model.SetBurnVariable("EnableTransporter", transporterSelected);
                }
            }
        }

        public FeatureSelectionViewModel(BootstrapperApplicationModel model)
        {
            Model = model;

            // Writing the defaults here means Burn holds all three variables even if the user
            // never touches a flag. The setters alone would leave the variables unset, because
            // they write only on change.
            model.SetBurnVariable("EnableCommissioning", commissioningSelected);
            model.SetBurnVariable("EnablePlugins", pluginsSelected);
            model.SetBurnVariable("EnableTransporter", transporterSelected);
        }
    }
}
