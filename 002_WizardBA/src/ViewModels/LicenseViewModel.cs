/*
 * Tracks whether the licence was accepted. Each change is published as EULAAcceptedEvent through
 * the model's aggregator before bindings are notified. The setter is private, so SetEULA is the
 * only way in, and setting the same value again publishes nothing.
 */
using Prism.Events;
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class LicenseViewModel : BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }
        private bool eulaAccepted;
        private IEventAggregator _ea;


        public bool EULA_Accepted
        {
            get
            {
                return this.eulaAccepted;
            }

            private set
            {
                if (this.eulaAccepted != value)
                {
                    this.eulaAccepted = value;
                    _ea.GetEvent<EULAAcceptedEvent>().Publish(EULA_Accepted);
                    this.RaisePropertyChanged("EULA_Accepted");
                }
            }
        }
        public void SetEULA (bool value)
        {
            EULA_Accepted = value;
        }

        public LicenseViewModel(BootstrapperApplicationModel model)
        {
            Model = model;
            _ea = model.Aggregator;
        }
    }
}
