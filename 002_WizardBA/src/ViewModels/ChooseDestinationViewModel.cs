/*
 * Keeps the install folder chosen in the wizard in step with the Burn variable
 * DestinationLocation. The constructor reads and formats the variable once, and each later change
 * made through the property is written back to Burn.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class ChooseDestinationViewModel : BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        private string destinationLocation;
        public string DestinationLocation
        {
            get { return destinationLocation; }
            set
            {
                if (destinationLocation != value)
                {
                    destinationLocation = value;
                    RaisePropertyChanged("DestinationLocation");
                    // Trailing backslashes are stripped only from the Burn copy, so a bound value
                    // of "C:\App\" is stored in Burn as "C:\App" while the page keeps its text
                    // unchanged.
                    Model.SetBurnVariable("DestinationLocation", destinationLocation.TrimEnd('\\'));
                }
            }
        }

        public ChooseDestinationViewModel(BootstrapperApplicationModel model)
        {
            Model = model;

            Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine engine = Model.BootstrapperApplication.Engine;
            // Assigned to the field and not to the property, so loading the initial value does not
            // write it back to Burn.
            destinationLocation = engine.FormatString(engine.StringVariables["DestinationLocation"]);
        }
    }
}
