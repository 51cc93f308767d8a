/*
 * Holds the proxy settings that a bound view edits: host, port, user name and password. Each
 * property setter acts only when the value actually changes. It stores the value, raises the
 * change notification, and writes the value to the Burn variable that has the same name as the
 * property. The constructor must receive a non-null model, because every change calls through it.
 */
using Prism.Mvvm;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class ProxyConfigViewModel: BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        private string proxyHost;
        public string ProxyHost
        {
            get
            {
                return proxyHost;
            }

            set
            {
                if(this.proxyHost != value)
                {
                    this.proxyHost = value;
                    RaisePropertyChanged("ProxyHost");
                    Model.SetBurnVariable("ProxyHost", proxyHost);
                }
            }
        }

        private string proxyPort;
        public string ProxyPort
        {
            get
            {
                return proxyPort;
            }

            set
            {
                if (this.proxyPort != value)
                {
                    this.proxyPort = value;
                    RaisePropertyChanged("ProxyPort");
                    Model.SetBurnVariable("ProxyPort", proxyPort);
                }
            }
        }

        private string proxyUsername;
        public string ProxyUsername
        {
            get
            {
                return proxyUsername;
            }

            set
            {
                if (this.proxyUsername != value)
                {
                    this.proxyUsername = value;
                    RaisePropertyChanged("ProxyUsername");
                    Model.SetBurnVariable("ProxyUsername", proxyUsername);
                }
            }
        }

        /// <summary>
        /// The Burn variable gets nothing from this starting value. It is written only when a
        /// different value is assigned, so assigning "*" again does nothing.
        /// </summary>
        private string proxyPassword = "*";
        public string ProxyPassword
        {
            get
            {
                return proxyPassword;
            }

            set
            {
                if (this.proxyPassword != value)
                {
                    this.proxyPassword = value;
                    RaisePropertyChanged("ProxyPassword");
                    Model.SetBurnVariable("ProxyPassword", proxyPassword);
                }
            }
        }


        /// <summary>
        /// Model is stored here because every property setter uses it. A null model makes the first
        /// real change throw a NullReferenceException.
        /// </summary>
        public ProxyConfigViewModel(BootstrapperApplicationModel model)
        {
            Model = model;
        }
    }
}
