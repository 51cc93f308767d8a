/*
 * Builds the wizard's final page from the Burn outcome: the title, result sentence, error code,
 * extra notes and an optional help link. These depend on the install mode, Model.FinalResult, the
 * failing package and whether a restart is pending. Setting Mode drives it: the setter calls
 * SetFinishViewText, which caches the result, gets the base sentence from SetResultMessage, then
 * overwrites parts of it for known packages and codes. On a failure of the InstallIIS package it
 * also copies the Windows DISM and CBS logs beside that package's log. The LaunchSensorView choice
 * goes out to the rest of the wizard through the model's event aggregator.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using System.IO;
using WizardBA.Models;

namespace WizardBA.ViewModels
{
    public class InstallFinishViewModel : BindableBase
    {
        public BootstrapperApplicationModel Model { get; set; }

        /// <summary>
        /// Mode picks both the verb in the result sentence and which title and message branch
        /// SetFinishViewText takes.
        /// </summary>
        private InstallViewModel.InstallMode mode;
        private bool launchSensorView;
        
        private bool installSuccessBool;
        private bool urlReferenceBool;
        /// <summary>
        /// Kept as the negation of urlReferenceBool by the UrlReferenceBool setter, so a view can
        /// bind to either state.
        /// </summary>
        private bool invertUrlReferenceBool;

        private string resultTitle;
        private string resultMessage;
        private string errorMessage;
        private string additionalMessage;
        private string urlReference;

        private IEventAggregator _ea;

        /// <summary>
        /// Holds the FinalResult that was last turned into text; the Mode setter compares it
        /// against the model to decide whether to rebuild.
        /// </summary>
        private int finalResult;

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

                // The refresh runs even when Mode did not change. It is skipped only when a
                // nonzero result equals the cached one, so the text for a failure, and the log
                // copying for an IIS failure, happen once per result code. A zero result is
                // rebuilt on every set, which lets the wording switch, for example, from installed
                // to repaired.
                if(Model.FinalResult == 0 || finalResult != Model.FinalResult)
                {
                    SetFinishViewText();
                }
            }
        }

        public bool LaunchSensorView
        {
            get
            {
                return this.launchSensorView;
            }

            private set
            {
                if (this.launchSensorView != value)
                {
                    this.launchSensorView = value;
                    // Subscribers receive the new value before bound controls are notified, and
                    // nothing is published when the value is unchanged.
                    _ea.GetEvent<LaunchSensorViewEvent>().Publish(LaunchSensorView);
                    this.RaisePropertyChanged("LaunchSensorView");
                }
            }
        }

        public bool InstallSuccessBool
        {
            get
            {
                return this.installSuccessBool;
            }

            set
            {
                if (this.installSuccessBool != value)
                {
                    this.installSuccessBool = value;
                    this.RaisePropertyChanged("InstallSuccessBool");
                }
            }
        }

        public bool InvertUrlReferenceBool
        {
            get
            {
                return this.invertUrlReferenceBool;
            }

            set
            {
                if (this.invertUrlReferenceBool != value)
                {
                    this.invertUrlReferenceBool = value;
                    this.RaisePropertyChanged("InvertUrlReferenceBool");
                }
            }
        }

        public bool UrlReferenceBool
        {
            get
            {
                return this.urlReferenceBool;
            }

            set
            {
                // The inverse is updated before the equality check, so it matches the negation of
                // the value even on a repeated set.
                InvertUrlReferenceBool = !value;

                if (this.urlReferenceBool != value)
                {
                    this.urlReferenceBool = value;
                    this.RaisePropertyChanged("UrlReferenceBool");
                }
            }
        }

        public string ResultTitle
        {
            get
            {
                return this.resultTitle;
            }

            set
            {
                if (this.resultTitle != value)
                {
                    this.resultTitle = value;
                    this.RaisePropertyChanged("ResultTitle");
                }
            }
        }

        public string ResultMessage
        {
            get
            {
                return this.resultMessage;
            }

            set
            {
                if (this.resultMessage != value)
                {
                    this.resultMessage = value;
                    this.RaisePropertyChanged("ResultMessage");
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                if (this.errorMessage != value)
                {
                    this.errorMessage = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        public string AdditionalMessage
        {
            get
            {
                return this.additionalMessage;
            }

            set
            {
                if (this.additionalMessage != value)
                {
                    this.additionalMessage = value;
                    this.RaisePropertyChanged("AdditionalMessage");
                }
            }
        }

        public string UrlReference
        {
            get
            {
                return this.urlReference;
            }

            set
            {
                // A null or empty link turns UrlReferenceBool false and InvertUrlReferenceBool
                // true; any other text does the opposite.
                UrlReferenceBool = !String.IsNullOrEmpty(value);

                if (this.urlReference != value)
                {
                    this.urlReference = value;
                    this.RaisePropertyChanged("UrlReference");
                }
            }
        }

        /// <summary>
        /// Copies the Windows DISM and CBS logs next to the bundle's InstallIIS log, reusing its
        /// file name. For example, a log variable ending in "Setup_InstallIIS.log" yields
        /// "Setup_InstallIIS_dism.log" and "Setup_InstallIIS_CBS.log".
        /// </summary>
        private void CopyDismLogFiles(string logLocation)
        {
            // C:\Windows\Logs\DISM
            // C:\Windows\Logs\CBS

            string sourceWindowsLogsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + "\\Logs\\";
            // Replace swaps every ".log" found in the path, not only the extension at the end.
            string destDismLog = Model.GetBurnVariable("WixBundleLog_InstallIIS").Replace(".log", "_dism.log");
            string destCbsLog = Model.GetBurnVariable("WixBundleLog_InstallIIS").Replace(".log", "_CBS.log");
            // Existing copies are kept. A copy that fails, say of a missing or locked source log,
            // is logged, and the copy after it is skipped.
            try
            {
                if (!File.Exists(destDismLog))
                {
                    File.Copy(sourceWindowsLogsFolder + "DISM\\dism.log", destDismLog);
                }
                if (!File.Exists(destCbsLog))
                {
                    File.Copy(sourceWindowsLogsFolder + "CBS\\CBS.log", destCbsLog);
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Builds the sentence under the title from the result code. A zero result gives the
        /// success wording: the mode verb, then the package text and a period, plus "Click Finish
        /// to exit the wizard." outside quiet mode. The Cancel and Abort codes get their own
        /// endings. Any other code names Model.FailedPackage when it is set; otherwise the sentence
        /// becomes empty.
        /// </summary>
        public void SetResultMessage(int finalResult)
        {
            string resmsg = "The Installation Wizard ";

            if (finalResult == 0)
            {
                resmsg += "successfully ";

                switch (Mode)
                {
                    case InstallViewModel.InstallMode.Install:
                        resmsg += "installed ";
                        break;
                    case InstallViewModel.InstallMode.Modify:
                        resmsg += "modified ";
                        break;
                    case InstallViewModel.InstallMode.Remove:
                        resmsg += "uninstalled ";
                        break;
                    case InstallViewModel.InstallMode.Repair:
                        resmsg += "repaired ";
                        break;
                }

                resmsg += Model.GetTextOfPackagesInstalling() + ".";

                if (!Model.QuietMode)
                {
                    resmsg += " Click Finish to exit the wizard.";
                }
            }
            else if (finalResult == (int)Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel)
            {
                resmsg += "was cancelled.";
            }
            else if (finalResult == (int)Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Abort)
            {
                resmsg += "was aborted.";
            } else if (!String.IsNullOrEmpty(Model.FailedPackage))
            {
                // Uses the lower-cased enum name as the verb, so Repair gives "failed to repair"
                // and Remove gives "failed to remove".
                resmsg += "failed to " + Mode.ToString().ToLower() + " " + Model.FailedPackage + ".";
            }
            else
            {
                resmsg = "";
            }

            // The restart note is added in every outcome, with a separating space only when text
            // comes before it. With no other text, the whole message is the restart note.
            if (Model.RestartRequired)
            {
                if (!String.IsNullOrEmpty(resmsg))
                {
                    resmsg += " ";
                }
                resmsg += "A restart is required before continuing installation.";

                if (!Model.QuietMode)
                {
                    resmsg += " Click Restart to restart computer.";
                }
            }

            ResultMessage = resmsg;
        }

        /// <summary>
        /// Needs Mode and Model.FinalResult set first. It resets InstallSuccessBool, works out the
        /// log folder and writes the base sentence, then fills in the title, error, notes and link
        /// for the mode. The package branches may replace ResultMessage, so SetResultMessage has to
        /// run before them.
        /// </summary>
        private void SetFinishViewText()
        {
            finalResult = Model.FinalResult;
            InstallSuccessBool = false;
            // A missing variable shows fixed text; otherwise the folder is the parent of the log
            // file's path plus a trailing backslash, for example C:\Logs\setup.log gives C:\Logs\.
            string logLocation = Model.GetBurnVariable("LogLocation");
            if (logLocation == null)
            {
                logLocation = "Log location unknown";
            }
            else
            {
                logLocation = Directory.GetParent(logLocation) + "\\";
            }

            SetResultMessage(finalResult);

            switch (Mode)
            {
                case InstallViewModel.InstallMode.Install:
                case InstallViewModel.InstallMode.Modify:
                case InstallViewModel.InstallMode.Repair:
                    // The link and error are cleared for every non-remove mode, so a refresh
                    // cannot keep values from an earlier failure; only the InstallIIS failure sets
                    // the link again.
                    UrlReference = "";
                    ErrorMessage = "";
                    if (finalResult == 0)
                    {
                        if (Model.RestartRequired)
                        {
                            ResultTitle = "Restart Required";
                            AdditionalMessage = "You will not be able to install SensorView until you restart your computer.";
                        }
                        else if (Mode == InstallViewModel.InstallMode.Install)
                        {
                            // InstallSuccessBool becomes true only for a fresh install that
                            // succeeded with no restart pending. A successful modify or repair
                            // gets the maintenance title instead.
                            InstallSuccessBool = true;
                            ResultTitle = "Installation Wizard Complete";
                            AdditionalMessage = "When SensorView loads, the default account is administrator/admin. Please ensure you change the password as well as updating your email information for the Administrator account.";
                        }
                        else
                        {
                            ResultTitle = "Mainentenance Wizard Complete";
                            AdditionalMessage = "";
                        }
                    }
                    else
                    {
                        // A failure first gets a mode-based title and the log folder, then the
                        // error is refined by Model.Package. A pending restart overrides all of
                        // these, since it replaces both the title and the note.
                        ResultTitle = Mode == InstallViewModel.InstallMode.Install ? "Installation Wizard Failed" : "Mainentenance Wizard Failed";
                        AdditionalMessage = "Installer Log Location: \"" + logLocation + "\"";
                        if (Model.RestartRequired)
                        {
                            // ToString("X") prints the int as its 32-bit two's-complement hex
                            // pattern, so a result of -1 is shown as 0xFFFFFFFF.
                            ErrorMessage = "Restart Required Error Code: 0x" + finalResult.ToString("X");
                            ResultTitle = "Restart Required";
                            AdditionalMessage = "You will not be able to install SensorView until you restart your computer.";
                        }
                        else if (Model.Package == "NetFx48")
                        {
                            // This replaces the sentence produced by SetResultMessage outright.
                            ResultMessage = ".NET Framework 4.8 failed to install.";
                            ErrorMessage = ".NET Framework 4.8 Error Code: 0x" + finalResult.ToString("X");
                        }
                        else if (Model.Package == "RetrievePackages")
                        {
                            ErrorMessage = "Retrieve SensorView Error Code: 0x" + finalResult.ToString("X");

                            // Codes are compared as upper-case hex strings without the 0x prefix,
                            // the same form that ErrorMessage shows.
                            if (finalResult.ToString("X") == "80131509")
                            {
                                ResultMessage = "Unable to download necessary SensorView/Transporter files from its FOTA server over port 443. Please check your network proxy server configuration or network transport connection.";
                            }
                        }
                        else if (Model.Package == "InstallIIS")
                        {
                            ErrorMessage = "Windows Dism.exe Error Code: 0x" + finalResult.ToString("X");
                            UrlReference = "https://support.example/s/article/DISM-Failure-Seen-During-SensorView-Installation";

                            // Copy dism and cbs log files next to the IIS install log to aid in diagnosing dism failures.
                            CopyDismLogFiles(logLocation);

                            if (finalResult.ToString("X") == "800F0954") // CBS_E_NEW_SERVICING_STACK_REQUIRED (https://docs.microsoft.com/en-us/windows/win32/wua_sdk/wua-success-and-error-codes-)
                            {
                                ResultMessage = "\u202CDism.exe failed to install IIS. You may not have access to the Windows Service Update Server (WSUS). You may need to bypass WSUS. See link below.";
                            }
                            else if (finalResult.ToString("X") == "80240438") // WU_E_EULAS_DECLINED (https://docs.microsoft.com/en-us/windows/win32/wua_sdk/wua-success-and-error-codes-)
                            {
                                ResultMessage = "\u202CDism.exe failed to install IIS. You may not have access to the Windows Service Update Server (WSUS). Check your VPN connection if applicable. You may need to bypass WSUS. See link below.";
                            }
                            else if (finalResult.ToString("X") == "800F0922")
                            {
                                ResultMessage = "\u202CDism.exe failed to install .NET Framework. Request for installation of .NET Framework may have been denied or did not complete.";
                            }
                            else
                            {
                                // Any other DISM code gets the generic message; the help link and
                                // the copied logs apply to every InstallIIS failure.
                                ResultMessage = "\u202CDism.exe failed to install IIS. Your Windows version may be corrupted or missing files.";
                            }
                        }
                        else
                        {
                            ErrorMessage = "Error Code: 0x" + finalResult.ToString("X");
                        }
                    }
                    break;
                // A removal reports only complete or failed, and no package-specific branch
                // applies here.
                case InstallViewModel.InstallMode.Remove:
                    if (finalResult == 0)
                    {
                        ResultTitle = "Uninstall Complete";
                        AdditionalMessage = "";
                    }
                    else
                    {
                        ResultTitle = "Uninstall Failed";
                        ErrorMessage = "Error Code: 0x" + finalResult.ToString("X");
                        AdditionalMessage = "Installer Log Location: \"" + logLocation + "\"";
                    }
                    break;
            }
        }

        /// <summary>
        /// The only way to change LaunchSensorView from outside this class; a change also publishes
        /// LaunchSensorViewEvent.
        /// </summary>
        public void SetLaunchSensorView(bool value)
        {
            LaunchSensorView = value;
        }

        /// <summary>
        /// Mode is set before _ea is assigned. That set already builds the finish text from the
        /// current Model.FinalResult, and building it does not touch the aggregator.
        /// </summary>
        public InstallFinishViewModel(BootstrapperApplicationModel model)
        {
            Model = model;
            Mode = InstallViewModel.InstallMode.Install;
            _ea = model.Aggregator;
        }
    }   
}
