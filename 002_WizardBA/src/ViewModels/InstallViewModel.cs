/*
 * Runs the wizard and engine callbacks of a Burn bootstrapper application: it holds the wizard's
 * page, install state and mode, exposes the Prism commands bound to the wizard buttons, and reacts
 * to the engine's plan and apply events. The constructor creates the child view models and views,
 * subscribes to the engine and event-aggregator events, and builds the commands.
 * InstallPrerequisites or GetFirstPage picks the start page; Next and Back walk the pages;
 * Install, Modify or Remove call Model.PlanAction. The engine then raises PlanPackageBegin for
 * each package, PlanComplete starts the apply, and the execute, error and unregister handlers
 * write the first nonzero result into Model.FinalResult. ApplyComplete either shows the finish
 * page or, after a successful prerequisite pass, calls GetFirstPage for another run, and
 * EventWaitHandle blocks the restart wait until a command releases it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using WizardBA.Models;
using WizardBA.Views;
using System.Diagnostics;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace WizardBA.ViewModels
{
    /// <summary>
    /// Every change to State or CurrentPage calls Refresh, so all seven commands re-read their
    /// CanExecute; the other bindable flags only raise PropertyChanged for their own name.
    /// </summary>
    public class InstallViewModel : BindableBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Age limit in days used by DeleteOldLogFiles; with 30, a file created more than 30 days
        /// before the call is deleted.
        /// </summary>
        private const int MAXLOGFILEDAYS = 30;

        /// <summary>
        /// Appended after two blank lines to the prerequisite prompt and the remove confirmation;
        /// the Install and Modify commands build the same text inline instead.
        /// </summary>
        private const string WARNINGMESSAGE = "WARNING: Once started, this operation cannot be cancelled.";
        /// <summary>
        /// Engine handlers test for Cancelled and answer Result.Cancel; ApplyBegin sets Applying,
        /// which disables Cancel and Next through their CanExecute checks.
        /// </summary>
        public enum InstallState
        {
            Initializing,
            Present,
            NotPresent,
            Applying,
            Cancelled
        };
        /// <summary>
        /// Forward order on a fresh install, as walked by Next: Welcome, License,
        /// ChooseDestination, ProxyConfig, FeatureSelection, SiteInformation, InstallReady.
        /// ModifyWelcome starts an installed-product run, and Progress and InstallFinish are only
        /// set by the engine handlers and CancelInstaller.
        /// </summary>
        public enum Pages
        {
            Welcome,
            License,
            ChooseDestination,
            ProxyConfig,
            FeatureSelection,
            SiteInformation,
            InstallReady,
            ModifyWelcome,
            Progress,
            InstallFinish
        };
        /// <summary>
        /// InstallModeChanged casts an int straight to this enum, so the declared order fixes the
        /// numbers: Install is 0, Modify 1, Repair 2, Remove 3.
        /// </summary>
        public enum InstallMode
        {
            Install,
            Modify,
            Repair,
            Remove
        };

        #region Properties

        /// <summary>
        /// The field's default is Initializing, so the constructor's State assignment changes
        /// nothing and triggers no Refresh.
        /// </summary>
        InstallViewModel.InstallState state;
        InstallViewModel.InstallMode mode;
        /// <summary>
        /// Filled by InstallPrerequisites with the mode chosen before it forces Install, so
        /// GetFirstPage can restore that mode after a prerequisite pass.
        /// </summary>
        InstallViewModel.InstallMode startMode;
        InstallViewModel.Pages currentPage;

        /// <summary>
        /// Has no view model; SetFirstPage, GetFirstPage and BackCommand show it for the Welcome
        /// page.
        /// </summary>
        public WelcomeView WelcomeView
        {
            get;
            private set;
        }
        public ModifyWelcomeView ModifyWelcomeView
        {
            get;
            private set;
        }
        /// <summary>
        /// The same model object is handed to every child view model, and carries the engine
        /// variables, QuietMode, FinalResult and the package bookkeeping that the handlers below
        /// share.
        /// </summary>
        public BootstrapperApplicationModel Model
        {
            get;
            private set;
        }
        public Engine Engine
        {
            get;
            private set;
        }
        /// <summary>
        /// Enabled only while CurrentPage is InstallReady, the one page where Next is disabled.
        /// </summary>
        public ICommand InstallCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Enabled only on FeatureSelection, which a Modify run reaches from ModifyWelcome through
        /// Next.
        /// </summary>
        public ICommand ModifyCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Disabled once State is Cancelled or Applying.
        /// </summary>
        public ICommand CancelCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Disabled on Welcome, ModifyWelcome and Progress.
        /// </summary>
        public ICommand BackCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// CanExecute is NextCanExecute, re-read by Refresh and by EULAChanged.
        /// </summary>
        public ICommand NextCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Enabled only on the InstallFinish page, as is RestartCommand.
        /// </summary>
        public ICommand FinishCommand
        {
            get;
            private set;
        }
        public ICommand RestartCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Set true when Next reaches the InstallReady page and cleared by Back, by a confirmed
        /// install and by CancelInstaller.
        /// </summary>
        bool installReady;
        public bool InstallReady
        {
            get
            {
                return this.installReady;
            }
            set
            {
                // Like the other setters here, this raises PropertyChanged only when the value
                // really changes, so setting the same value twice notifies once.
                if (this.installReady != value)
                {
                    this.installReady = value;
                    this.RaisePropertyChanged("InstallReady");
                }
            }
        }
        /// <summary>
        /// Set true when a Modify run moves to FeatureSelection, cleared on Back, on a confirmed
        /// modify and by CancelInstaller.
        /// </summary>
        bool modifyReady;
        public bool ModifyReady
        {
            get
            {
                return this.modifyReady;
            }
            set
            {
                if (this.modifyReady != value)
                {
                    this.modifyReady = value;
                    this.RaisePropertyChanged("ModifyReady");
                }
            }
        }
        bool backEnabled;
        public bool BackEnabled
        {
            get
            {
                return this.backEnabled;
            }
            set
            {
                if (this.backEnabled != value)
                {
                    this.backEnabled = value;
                    this.RaisePropertyChanged("BackEnabled");
                }
            }
        }
        bool nextEnabled;
        public bool NextEnabled
        {
            get
            {
                return this.nextEnabled;
            }
            set
            {
                if (this.nextEnabled != value)
                {
                    this.nextEnabled = value;
                    this.RaisePropertyChanged("NextEnabled");
                }
            }
        }
        bool finishEnabled;
        public bool FinishEnabled
        {
            get
            {
                return this.finishEnabled;
            }
            set
            {
                if (this.finishEnabled != value)
                {
                    this.finishEnabled = value;
                    this.RaisePropertyChanged("FinishEnabled");
                }
            }
        }
        bool restartEnabled;
        public bool RestartEnabled
        {
            get
            {
                return this.restartEnabled;
            }
            set
            {
                if (this.restartEnabled != value)
                {
                    this.restartEnabled = value;
                    this.RaisePropertyChanged("RestartEnabled");
                }
            }
        }
        /// <summary>
        /// Also overwritten by the State setter with the state's enum name, for example "Applying".
        /// </summary>
        string message;
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                if (this.message != value)
                {
                    this.message = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }
        /// <summary>
        /// A change replaces Message with the state name and calls Refresh; for example, moving to
        /// Applying makes CancelCommand's CanExecute return false at once.
        /// </summary>
        public InstallViewModel.InstallState State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.Message = this.state.ToString();
                    this.RaisePropertyChanged("State");
                    this.Refresh();
                }
            }
        }
        /// <summary>
        /// CurrentPage and CurrentView are separate properties, so every caller sets both; the page
        /// drives command availability through Refresh, the view drives what is shown.
        /// </summary>
        public InstallViewModel.Pages CurrentPage
        {
            get
            {
                return this.currentPage;
            }
            set
            {
                if (this.currentPage != value)
                {
                    this.currentPage = value;
                    this.RaisePropertyChanged("CurrentPage");
                    this.Refresh();
                }
            }
        }
        Page currentView;
        /// <summary>
        /// Holds the WPF page currently displayed; it is a reference compared by identity against
        /// the cached views.
        /// </summary>
        public Page CurrentView
        {
            get
            {
                return this.currentView;
            }
            set
            {
                if (this.currentView != value)
                {
                    this.currentView = value;
                    // Each entry to the progress view resets the bar to 0 and reloads the action
                    // text, so a second apply after a prerequisite pass starts from zero.
                    if (this.currentView == this.progressView)
                    {
                        this.progressViewModel.ProgressPercentage = 0;
                        this.progressViewModel.SetApplyingActionText();
                    }
                    this.RaisePropertyChanged("CurrentView");
                }
            }
        }
        bool eulaAccepted;
        /// <summary>
        /// Updated from EULAAcceptedEvent and read by NextCanExecute, which gates Next on the
        /// License page.
        /// </summary>
        public bool EULA_Accepted
        {
            get
            {
                return this.eulaAccepted;
            }
            set
            {
                if (this.eulaAccepted != value)
                {
                    this.eulaAccepted = value;
                    this.RaisePropertyChanged("EULA_Accepted");
                }
            }
        }

        bool launchSV;
        /// <summary>
        /// Updated from LaunchSensorViewEvent; FinishCommand reads the backing field to decide
        /// whether to open a local web address before shutting down.
        /// </summary>
        public bool LaunchSV
        {
            get
            {
                return this.launchSV;
            }
            set
            {
                if (this.launchSV != value)
                {
                    this.launchSV = value;
                    this.RaisePropertyChanged("LaunchSV");
                }
            }
        }

        /// <summary>
        /// Besides the wizard and the prerequisite check, InstallModeChangedEvent can change this;
        /// PlanPackageBegin and the finish and progress view models read it.
        /// </summary>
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

        /// <summary>
        /// Written only by InstallPrerequisites in this class and read by GetFirstPage.
        /// </summary>
        public InstallViewModel.InstallMode StartMode
        {
            get
            {
                return this.startMode;
            }
            set
            {
                if (this.startMode != value)
                {
                    this.startMode = value;
                    this.RaisePropertyChanged("StartMode");
                }
            }
        }
        /// <summary>
        /// Manual-reset and created unsignalled; WaitForRestart blocks on it, and RestartCommand,
        /// FinishCommand and CancelInstaller set it. Once set it stays signalled, so any later wait
        /// returns at once.
        /// </summary>
        EventWaitHandle EventWaitHandle;
        LicenseViewModel licenseViewModel;
        ChooseDestinationViewModel chooseDestinationViewModel;
        FeatureSelectionViewModel featureSelectionViewModel;
        ProxyConfigViewModel proxyConfigViewModel;
        /// <summary>
        /// Stays null when IISFeatures was not 1 while the view models were created; see
        /// CreateSiteInfoViewModel.
        /// </summary>
        SiteInformationViewModel siteInformationViewModel;
        InstallReadyViewModel installReadyViewModel;
        public InstallFinishViewModel installFinishViewModel;
        public ModifyWelcomeViewModel modifyWelcomeViewModel;
        public ProgressViewModel progressViewModel;
        LicenseView licenseView;
        ChooseDestinationView chooseDestinationView;
        ProxyConfigView proxyConfigView;
        FeatureSelectionView featureSelectionView;
        SiteInformationView siteInformationView;
        InstallReadyView installReadyView;
        InstallFinishView installFinishView;
        ProgressView progressView;
        #endregion

        #region Methods
        /// <summary>
        /// Returns true only when the user confirms; on any other answer it calls CancelInstaller
        /// itself before returning false, so callers only act on true. In interactive mode the
        /// answer is the button pressed, shown in a message box over the model's window. In quiet
        /// mode it is a console line.
        /// </summary>
        public bool InstallationPrompt(string msg, string title = "", MessageBoxButton msgType = MessageBoxButton.YesNo, MessageBoxImage info = MessageBoxImage.Warning, MessageBoxResult msgBoxResult = MessageBoxResult.Yes)
        {
            bool userAccepted = true;
            if (!Model.QuietMode)
            {
                // msgBoxResult is both the default button and the answer that counts as
                // acceptance.
                MessageBoxResult msgResult = MessageBox.Show(Model.GetWindow(), msg, title, msgType, info, msgBoxResult);

                Model.LogMessage(LogLevel.Standard, msg);

                // CancelCommand passes No here, so in that dialog pressing No keeps setup running
                // and pressing Yes cancels it.
                if (msgResult == msgBoxResult)
                {
                    Model.LogMessage(LogLevel.Standard, "Continuing with installation...");
                }
                else
                {
                    userAccepted = false;
                    CancelInstaller();
                }
            }
            else
            {
                // Quiet mode asks on the console; the default answer is N, shown in brackets.
                Model.LogMessage(LogLevel.Standard, msg + " (Y[y]/N[n]) [N]:");
                string value = "N";

                string readvalue = Console.ReadLine();
                // Empty input or end of input (a null read) keeps "N"; any other text replaces it
                // as typed.
                if (!value.Equals(readvalue, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(readvalue))
                {
                    value = readvalue;
                }

                Model.LogMessage(LogLevel.Verbose, "User input: " + value);
                // Only a single y or n matches, ignoring case; for example "Yes" or "no" falls to
                // the invalid-answer branch.
                bool isY = value.Equals("y", StringComparison.OrdinalIgnoreCase);
                bool isN = value.Equals("n", StringComparison.OrdinalIgnoreCase);

                if (isY)
                {
                    Model.LogMessage(LogLevel.Standard, "Continuing with installation...");
                }
                else if (!isN)
                {
                    userAccepted = false;
                    Model.LogMessage(LogLevel.Standard, "\"Y[y]\" or \"N[n]\" wasn't entered.");
                    // Written before CancelInstaller, which only replaces a FinalResult of 0 with
                    // 2, so an invalid answer ends with 3.
                    Model.FinalResult = 3;
                    CancelInstaller();
                }
                else
                {
                    // An explicit n cancels without setting a code here, so CancelInstaller
                    // records 2 if nothing was recorded yet.
                    userAccepted = false;
                    CancelInstaller();
                }
            }
            return userAccepted;
        }

        /// <summary>
        /// Sets the wait handle first so a thread blocked in WaitForRestart resumes, then marks the
        /// state Cancelled so the engine callbacks answer Result.Cancel.
        /// </summary>
        public void CancelInstaller()
        {
            this.EventWaitHandle.Set();
            this.State = InstallState.Cancelled;

            // Away from the finish page, or with a restart pending, a FinalResult of 0 becomes 2;
            // an earlier nonzero code is kept. The finish view model gets the current mode either
            // way.
            if (this.CurrentView != this.installFinishView || this.Model.RestartRequired)
            {
                if (this.Model.FinalResult == 0)
                {
                    this.Model.FinalResult = 2;
                    this.State = InstallState.Cancelled;
                }

                this.installFinishViewModel.Mode = this.Mode;
            }
            // On the finish page, in quiet mode or with FinalResult 9 the UI dispatcher is shut
            // down at once; otherwise the wizard jumps to the finish page with only Finish
            // enabled.
            if (this.CurrentView == this.installFinishView || this.Model.QuietMode || this.Model.FinalResult == 9)
            {
                WizardBootstrapperApplication.Dispatcher.InvokeShutdown();
            }
            else
            {
                // user cancelled before finish
                this.Model.InstallView.EnableCloseButton();

                // With Back, Next, Install and Modify flags off, Finish is the only way left to
                // leave.
                this.FinishEnabled = true;
                this.NextEnabled = false;
                this.BackEnabled = false;
                this.ModifyReady = false;
                this.InstallReady = false;

                this.CurrentPage = Pages.InstallFinish;
                this.CurrentView = this.installFinishView;
            }
        }

        /// <summary>
        /// Picks Remove mode on ModifyWelcome when the model reports the product installed, else
        /// Install mode on Welcome; unlike GetFirstPage it does not consult StartMode or plan
        /// anything.
        /// </summary>
        public void SetFirstPage()
        {
            if (this.Model.SensorViewInstalled)
            {
                this.State = InstallState.Present;
                this.Mode = InstallViewModel.InstallMode.Remove;
                this.CurrentPage = Pages.ModifyWelcome;
                this.CurrentView = ModifyWelcomeView;
            }
            else
            {
                this.State = InstallState.NotPresent;
                this.Mode = InstallViewModel.InstallMode.Install;
                this.CurrentPage = Pages.Welcome;
                this.CurrentView = WelcomeView;
            }
        }

        /// <summary>
        /// Maps StartMode to the state, mode and first page. In quiet mode it also plans the
        /// matching launch action right away, because no button will be pressed; for example
        /// StartMode Repair plans LaunchAction.Repair. ApplyComplete calls it after a prerequisite
        /// pass, and InstallPrerequisites calls it in quiet mode when nothing is missing.
        /// </summary>
        public void GetFirstPage()
        {
            // Re-enabled first because an earlier apply has left Next disabled.
            this.NextEnabled = true;

            switch (StartMode)
            {
                case InstallViewModel.InstallMode.Install:
                    this.State = InstallViewModel.InstallState.NotPresent;
                    this.Mode = InstallViewModel.InstallMode.Install;
                    this.CurrentPage = Pages.Welcome;
                    this.CurrentView = WelcomeView;
                    // The progress view model gets the mode before apply starts so its action text
                    // matches.
                    if (Model.QuietMode)
                    {
                        this.Model.PlanAction(LaunchAction.Install);
                        this.progressViewModel.Mode = this.Mode;
                    }
                    break;
                case InstallViewModel.InstallMode.Remove:
                    this.State = InstallViewModel.InstallState.Present;
                    this.Mode = InstallViewModel.InstallMode.Remove;
                    this.CurrentPage = Pages.ModifyWelcome;
                    this.CurrentView = ModifyWelcomeView;
                    if (Model.QuietMode)
                    {
                        this.Model.PlanAction(LaunchAction.Uninstall);
                        this.progressViewModel.Mode = this.Mode;
                    }
                    break;
                case InstallViewModel.InstallMode.Modify:
                    this.State = InstallViewModel.InstallState.Present;
                    this.Mode = InstallViewModel.InstallMode.Modify;
                    this.CurrentPage = Pages.ModifyWelcome;
                    this.CurrentView = ModifyWelcomeView;
                    if (Model.QuietMode)
                    {
                        this.Model.PlanAction(LaunchAction.Modify);
                        this.progressViewModel.Mode = this.Mode;
                    }
                    break;
                case InstallViewModel.InstallMode.Repair:
                    this.State = InstallViewModel.InstallState.Present;
                    this.Mode = InstallViewModel.InstallMode.Repair;
                    this.CurrentPage = Pages.ModifyWelcome;
                    this.CurrentView = ModifyWelcomeView;
                    if (Model.QuietMode)
                    {
                        this.Model.PlanAction(LaunchAction.Repair);
                        this.progressViewModel.Mode = this.Mode;
                    }
                    break;
            }
        }

        /// <summary>
        /// Interactive runs enable the Restart button and block until the wait handle is set; quiet
        /// runs ask on the console. Only a value of 102 in FinalResult, set by RestartCommand or by
        /// a quiet yes, leads ApplyComplete to request the restart.
        /// </summary>
        private void WaitForRestart()
        {
            if (!Model.QuietMode)
            {
                this.RestartEnabled = true;
                // Blocks the calling thread; the commands that release it come from UI buttons, so
                // this must not run on the dispatcher thread itself or those buttons could never
                // fire.
                this.EventWaitHandle.WaitOne();
            }
            else
            {
                string msg = "Restart required to finish install." + "\n" + "Do you want to restart the computer now?";
                // A declined quiet prompt runs CancelInstaller inside InstallationPrompt, which in
                // quiet mode shuts the dispatcher down.
                if (InstallationPrompt(msg, "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes))
                {
                    Model.FinalResult = 102;
                }
            }
            if(Model.FinalResult == 102)
            {
                Model.LogMessage(LogLevel.Standard, "Restarting computer...");
            }
        }

        /// <summary>
        /// Only RestartCommand leads anywhere; any other command passed in does nothing.
        /// </summary>
        private void WaitForInput(ICommand command)
        {
            if (command == this.RestartCommand)
            {
                WaitForRestart();
            }
        }

        /// <summary>
        /// Turns a package id into the display name stored in Model.FailedPackage; an unknown id
        /// gets a suffix, so "Foo" becomes "Foo package".
        /// </summary>
        private string GetPackageType(string packageId)
        {
            switch (packageId)
            {
                case "NetFx48":
                    return ".NET Framework 4.8";
                case "InstallIIS":
                    return "IIS";
                case "RetrievePackages":
                    return "SensorView or Transporter";
                default:
                    return packageId + " package";
            }
        }

        /// <summary>
        /// Copies Mode into StartMode, then checks the framework variable against a fixed threshold
        /// and IISFeatures against 0. If either is missing, the run is forced to Install mode and
        /// the user is asked to install the prerequisites; on yes the Install plan starts, and
        /// PlanPackageBegin's prerequisite branch selects only those packages. It returns false
        /// only for a quiet-mode refusal. Int32.Parse throws on a missing or non-numeric variable,
        /// and nothing here catches it.
        /// </summary>
        public bool InstallPrerequisites()
        {
            bool userAccepted = true;
            this.StartMode = this.Mode;
            if (Int32.Parse(this.Model.GetBurnVariable("NETFRAMEWORK48")) < 528040 || Int32.Parse(this.Model.GetBurnVariable("IISFeatures")) == 0)
            {
                this.State = InstallViewModel.InstallState.NotPresent;
                this.Mode = InstallViewModel.InstallMode.Install;
                this.progressViewModel.Mode = this.Mode;
                string msg = "";
                // Both checks failing gives the combined message; otherwise the message names the
                // one prerequisite that is missing.
                if (Int32.Parse(this.Model.GetBurnVariable("NETFRAMEWORK48")) < 528040 && Int32.Parse(this.Model.GetBurnVariable("IISFeatures")) == 0)
                {
                    msg = ".NET Framework 4.8 needs to be updated and IIS needs to be installed before running this application. Internet access is required. Do you want to continue with installing these prerequisites?";
                }
                else if (Int32.Parse(this.Model.GetBurnVariable("NETFRAMEWORK48")) < 528040)
                {
                    msg = ".NET Framework 4.8 needs to be updated before running this application. Internet access is required. Do you want to continue with installing this prerequisite?";
                }
                else if (Int32.Parse(this.Model.GetBurnVariable("IISFeatures")) == 0)
                {
                    msg = "IIS needs to be installed before running this application. Internet access is required. Do you want to continue with installing this prerequisite?";
                }
                msg = msg + Environment.NewLine + Environment.NewLine + WARNINGMESSAGE;
                string title = "Prerequisites Required to Run Application";
                if (InstallationPrompt(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes))
                {
                    // Only the framework flag is written; a missing IIS is read straight from
                    // IISFeatures later by PlanPackageBegin.
                    if (Int32.Parse(this.Model.GetBurnVariable("NETFRAMEWORK48")) < 528040)
                    {
                        this.Model.SetBurnVariable("InstallNETFramework", "1");
                    }
                    this.Model.PlanAction(LaunchAction.Install);
                }
                else
                {
                    // In interactive mode a refusal still returns true, since InstallationPrompt
                    // has already cancelled and moved to the finish page.
                    if (Model.QuietMode)
                    {
                        userAccepted = false;
                    }
                }
            }
            else
            {
                // With nothing missing, quiet mode plans at once through GetFirstPage, while
                // interactive mode leaves the wizard to drive the run.
                if(Model.QuietMode)
                {
                    GetFirstPage();
                }
            }
            return userAccepted;
        }

        /// <summary>
        /// Deletes files in LogLocation created more than MAXLOGFILEDAYS ago. For example, at noon
        /// on the 31st, files created before noon on the 1st go. The search is not recursive, and
        /// the folder is removed only when no files remain. ApplyComplete logs an IO exception from
        /// here and carries on.
        /// </summary>
        private void DeleteOldLogFiles()
        {
            string logPath = Model.GetBurnVariable("LogLocation");
            if (Directory.Exists(logPath))
            {
                foreach (string fileName in Directory.GetFiles(logPath))
                {
                    // Compares local creation times against now minus 30 days, so a file's
                    // last-write time has no effect.
                    if (File.GetCreationTime(fileName) < DateTime.Now.AddDays(-MAXLOGFILEDAYS))
                    {
                        File.Delete(fileName);
                    }
                }
                // Re-lists the files after deleting; Directory.Delete without the recursive flag
                // throws if subfolders remain, and ApplyComplete logs that.
                if (Directory.GetFiles(logPath).Length == 0)
                {
                    Directory.Delete(logPath);
                }
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Field and flag setup comes first, then event wiring, child objects and commands. No
        /// State or CurrentPage change may come before the commands exist, since Refresh casts each
        /// of them.
        /// </summary>
        public InstallViewModel(BootstrapperApplicationModel model, Engine engine)
            : base()
        {
            this.Model = model;
            this.Engine = engine;
            this.State = InstallState.Initializing;

            // Manual reset means one Set releases the waiter and every later wait.
            this.EventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            this.BackEnabled = false;
            this.NextEnabled = true;
            this.FinishEnabled = false;
            this.RestartEnabled = false;
            this.InstallReady = false;
            this.ModifyReady = false;

            this.WireUpEventHandlers();
            // Views take their view models in their constructors, so CreateViews must follow
            // CreateViewModels; the site information view is skipped when its view model was not
            // made.
            this.CreateViewModels();
            this.CreateViews();

            // Child views publish these aggregator events; the handlers below copy the payload
            // into this view model.
            this.Model.Aggregator.GetEvent<EULAAcceptedEvent>().Subscribe(EULAChanged);
            this.Model.Aggregator.GetEvent<LaunchSensorViewEvent>().Subscribe(LaunchSVChanged);
            this.Model.Aggregator.GetEvent<InstallModeChangedEvent>().Subscribe(InstallModeChanged);

            // Any value other than "1" counts as online here, so the flag is true unless
            // OfflineInstall is exactly "1".
            this.modifyWelcomeViewModel.TransporterFeatureFlag = Model.GetBurnVariable("OfflineInstall") != "1";

            // Asks for confirmation, then plans Install; the engine carries on through
            // PlanPackageBegin, PlanComplete and ApplyBegin. On a refusal InstallationPrompt has
            // already cancelled.
            this.InstallCommand = new DelegateCommand(() =>
            {
                try
                {
                    string msg = "WARNING: Once started, this operation cannot be cancelled. Continue?";
                    string title = "User Cannot Cancel";
                    MessageBoxButton msgType = MessageBoxButton.YesNo;
                    MessageBoxImage info = MessageBoxImage.Warning;
                    if (InstallationPrompt(msg, title, msgType, info, MessageBoxResult.Yes))
                    {
                        Model.PlanAction(LaunchAction.Install);
                        this.progressViewModel.Mode = this.Mode;
                        // Install and Back are turned off so the plan cannot be started twice or
                        // the wizard stepped back while planning.
                        this.InstallReady = false;
                        this.BackEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => this.CurrentPage == Pages.InstallReady);
            // Same flow as Install but plans LaunchAction.Modify, which PlanPackageBegin turns
            // into repair requests.
            this.ModifyCommand = new DelegateCommand(() =>
            {
                try
                {
                    string msg = "WARNING: Once started, this operation cannot be cancelled. Continue?";
                    string title = "User Cannot Cancel";
                    MessageBoxButton msgType = MessageBoxButton.YesNo;
                    MessageBoxImage info = MessageBoxImage.Warning;
                    if (InstallationPrompt(msg, title, msgType, info, MessageBoxResult.Yes))
                    {
                        Model.PlanAction(LaunchAction.Modify);
                        this.progressViewModel.Mode = this.Mode;

                        this.ModifyReady = false;
                        this.BackEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => this.CurrentPage == Pages.FeatureSelection);
            // While Applying, it only flags Cancelled so the next engine callback answers
            // Result.Cancel. Otherwise it asks with No as the accepting button, so Yes leads to
            // CancelInstaller.
            this.CancelCommand = new DelegateCommand(() =>
            {
                try
                {
                    Model.LogMessage(LogLevel.Standard, "Cancelling installation...");

                    if (this.State == InstallState.Applying)
                    {
                        this.State = InstallState.Cancelled;
                    }
                    else
                    {
                        string msg = "Are you sure you want to cancel the setup?";
                        InstallationPrompt(msg, "Exit Setup", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                    }
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => this.State != InstallState.Cancelled && this.State != InstallState.Applying);
            // An installed product only steps FeatureSelection back to ModifyWelcome; other states
            // step one page back along the fresh-install order. Pages not listed, such as Welcome
            // or InstallFinish, leave everything unchanged.
            this.BackCommand = new DelegateCommand(() =>
            {
                try
                {
                    if (this.State == InstallState.Present)
                    {
                        if (this.CurrentPage == Pages.FeatureSelection)
                        {
                            this.CurrentPage = Pages.ModifyWelcome;
                            this.CurrentView = ModifyWelcomeView;
                            this.BackEnabled = false;
                            this.ModifyReady = false;
                            this.NextEnabled = true;
                        }
                    }
                    else
                    {
                        switch (this.CurrentPage)
                        {
                            case Pages.License:
                                this.CurrentPage = Pages.Welcome;
                                this.CurrentView = WelcomeView;
                                this.BackEnabled = false;
                                break;
                            case Pages.ChooseDestination:
                                this.CurrentPage = Pages.License;
                                this.CurrentView = licenseView;
                                break;
                            case Pages.ProxyConfig:
                                this.CurrentPage = Pages.ChooseDestination;
                                this.CurrentView = chooseDestinationView;
                                break;
                            case Pages.FeatureSelection:
                                this.CurrentPage = Pages.ProxyConfig;
                                this.CurrentView = proxyConfigView;
                                break;
                            case Pages.SiteInformation:
                                this.CurrentPage = Pages.FeatureSelection;
                                this.CurrentView = featureSelectionView;
                                break;
                            case Pages.InstallReady:
                                this.CurrentPage = Pages.SiteInformation;
                                this.CurrentView = siteInformationView;
                                // Leaving InstallReady turns the Install button off and Next back
                                // on.
                                this.InstallReady = false;
                                this.NextEnabled = true;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => this.CurrentPage != Pages.Welcome && this.CurrentPage != Pages.ModifyWelcome && this.CurrentPage != Pages.Progress);
            // For an installed product, Modify moves from ModifyWelcome to FeatureSelection and
            // Remove asks for confirmation and plans Uninstall. Otherwise Next steps one page
            // forward; from SiteInformation it decides the transporter flag and lands on
            // InstallReady, where Install becomes the only way forward.
            this.NextCommand = new DelegateCommand(() =>
            {
                try
                {
                    if (this.State == InstallState.Present)
                    {
                        // The progress view model gets the mode on every Next while the product is
                        // present, before any plan.
                        progressViewModel.Mode = Mode;
                        if (Mode == InstallMode.Modify)
                        {
                            if (CurrentPage == Pages.ModifyWelcome)
                            {
                                CurrentPage = Pages.FeatureSelection;
                                CurrentView = featureSelectionView;
                                BackEnabled = true;
                                ModifyReady = true;
                                // Next is turned off so ModifyCommand is the only way forward from
                                // feature selection.
                                NextEnabled = false;
                            }
                        }
                        else if (Mode == InstallMode.Remove && CurrentPage == Pages.ModifyWelcome)
                        {
                            string msg = "Do you want to completely remove the selected application and all of its features?" + Environment.NewLine + Environment.NewLine + WARNINGMESSAGE;

                            if (InstallationPrompt(msg, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes))
                            {
                                Model.PlanAction(LaunchAction.Uninstall);
                                this.BackEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        switch (this.CurrentPage)
                        {
                            case Pages.Welcome:
                                this.CurrentPage = Pages.License;
                                this.CurrentView = licenseView;
                                this.BackEnabled = true;
                                this.NextEnabled = true;
                                break;
                            case Pages.License:
                                this.CurrentPage = Pages.ChooseDestination;
                                this.CurrentView = chooseDestinationView;
                                break;
                            case Pages.ChooseDestination:
                                this.CurrentPage = Pages.ProxyConfig;
                                this.CurrentView = proxyConfigView;
                                break;
                            case Pages.ProxyConfig:
                                this.CurrentPage = Pages.FeatureSelection;
                                this.CurrentView = featureSelectionView;
                                break;
                            case Pages.FeatureSelection:
                                this.CurrentPage = Pages.SiteInformation;
                                this.CurrentView = siteInformationView;
                                break;
                            case Pages.SiteInformation:
                                // False when OfflineInstall is "1" or EnableTransporter is "0";
                                // for example "0" and "1" give true. The constructor's model
                                // parameter is the same object as Model.
                                this.installReadyViewModel.TransporterFeatureFlag = !(model.GetBurnVariable("OfflineInstall") == "1" || model.GetBurnVariable("EnableTransporter") == "0");
                                this.CurrentPage = Pages.InstallReady;
                                this.CurrentView = installReadyView;
                                this.InstallReady = true;
                                // Turning Next off and InstallReady on leaves the Install button
                                // as the only way forward.
                                this.NextEnabled = false;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => NextCanExecute());
            // FinalResult is set to 102 before the handle is released, so the thread waiting in
            // ApplyComplete reads 102 and requests the restart.
            this.RestartCommand = new DelegateCommand(() =>
            {
                try
                {
                    Model.LogMessage(LogLevel.Standard, "Restarting computer...");
                    Model.FinalResult = 102;
                    this.EventWaitHandle.Set();
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => this.CurrentPage == Pages.InstallFinish);
            // Releases any waiting thread, opens a local web address through the shell when
            // LaunchSV is set, then stops the UI dispatcher.
            this.FinishCommand = new DelegateCommand(() =>
            {
                try
                {
                    this.EventWaitHandle.Set();
                    if (this.launchSV)
                    {
                        System.Diagnostics.Process.Start("https://localhost/SensorView");
                    }
                    WizardBootstrapperApplication.Dispatcher.InvokeShutdown();
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
            }, () => this.CurrentPage == Pages.InstallFinish);
        }

        /// <summary>
        /// All child view models share this class's model; the site information one may be left
        /// null.
        /// </summary>
        private void CreateViewModels()
        {
            this.licenseViewModel = new LicenseViewModel(this.Model);
            this.chooseDestinationViewModel = new ChooseDestinationViewModel(this.Model);
            this.featureSelectionViewModel = new FeatureSelectionViewModel(this.Model);
            this.proxyConfigViewModel = new ProxyConfigViewModel(this.Model);
            CreateSiteInfoViewModel();
            this.installReadyViewModel = new InstallReadyViewModel(this.Model);
            this.installFinishViewModel = new InstallFinishViewModel(this.Model);
            this.modifyWelcomeViewModel = new ModifyWelcomeViewModel(this.Model);
            this.progressViewModel = new ProgressViewModel(this.Model);
        }
        private void CreateViews()
        {
            this.WelcomeView = new WelcomeView();
            this.licenseView = new LicenseView(this.licenseViewModel);
            this.chooseDestinationView = new ChooseDestinationView(this.chooseDestinationViewModel);
            this.proxyConfigView = new ProxyConfigView(this.proxyConfigViewModel);
            this.featureSelectionView = new FeatureSelectionView(this.featureSelectionViewModel);
            CreateSiteInfoView();
            this.installReadyView = new InstallReadyView(this.installReadyViewModel);
            this.installFinishView = new InstallFinishView(this.installFinishViewModel);
            this.progressView = new ProgressView(this.progressViewModel);
            this.ModifyWelcomeView = new ModifyWelcomeView(this.modifyWelcomeViewModel);
        }
        /// <summary>
        /// Makes the view model only once, and only when IISFeatures is exactly 1; the null check
        /// makes repeated calls harmless.
        /// </summary>
        public void CreateSiteInfoViewModel()
        {
            if (this.siteInformationViewModel == null && Int32.Parse(this.Model.GetBurnVariable("IISFeatures")) == 1)
            {
                this.siteInformationViewModel = new SiteInformationViewModel(this.Model);
            }
        }
        public void CreateSiteInfoView()
        {
            // Needs both the view model and IISFeatures equal to 1; if either is missing the view
            // stays null.
            if (this.siteInformationView == null && this.siteInformationViewModel != null && Int32.Parse(this.Model.GetBurnVariable("IISFeatures")) == 1)
            {
                this.siteInformationView = new SiteInformationView(this.siteInformationViewModel);
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// EULA_Accepted's setter does not call Refresh, so Next's availability is refreshed here
        /// by hand.
        /// </summary>
        private void EULAChanged(bool parameter)
        {
            this.EULA_Accepted = parameter;
            ((DelegateCommand)this.NextCommand).RaiseCanExecuteChanged();
        }
        private void LaunchSVChanged(bool parameter)
        {
            this.LaunchSV = parameter;
        }
        /// <summary>
        /// The int is cast without a range check; a value outside 0 to 3 gives a mode that matches
        /// no branch in NextCommand or PlanPackageBegin.
        /// </summary>
        private void InstallModeChanged(int parameter)
        {
            this.Mode = (InstallMode)parameter;
        }

        /// <summary>
        /// On License, Next follows the EULA checkbox; otherwise it is off while Applying and on
        /// InstallReady, and on for every other page.
        /// </summary>
        private bool NextCanExecute()
        {
            if (this.CurrentPage == Pages.License)
            {
                return this.EULA_Accepted;
            }
            else if (State == InstallState.Applying)
            {
                return false;
            }
            return this.CurrentPage != Pages.InstallReady;
        }
        /// <summary>
        /// Every related bundle is planned with RequestState.None, so a plan never installs,
        /// repairs or removes another bundle; a cancelled run also answers Result.Cancel.
        /// </summary>
        private void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            try
            {
                if (this.State == InstallState.Cancelled)
                {
                    e.Result = Result.Cancel;
                }

                e.State = RequestState.None;
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Sets each package's request state from Mode and the burn variables, only while the
        /// model's relation type is None; any package not named in a branch keeps the engine's
        /// default. It also fills Model.PackagesInstalling for the progress and finish views, and
        /// Int32.Parse failures are caught and logged.
        /// </summary>
        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            try
            {
                if (this.Model.RelationType == RelationType.None)
                {
                    if (State == InstallState.Cancelled)
                    {
                        e.Result = Result.Cancel;
                    }

                    // Modify repairs the download package online and the offline MSI offline,
                    // suppressing the other; other OfflineInstall values only record the package
                    // id.
                    if (this.Mode == InstallMode.Modify)
                    {
                        if (Model.GetBurnVariable("OfflineInstall") == "0")
                        {
                            if(e.PackageId.Equals("RetrievePackages", StringComparison.Ordinal))
                            {
                                e.State = RequestState.Repair;
                                this.Model.PackagesInstalling.Add(PackageType.SensorView);

                                // Transporter is listed as well only when EnableTransporter parses
                                // to 1.
                                if (Int32.Parse(Model.GetBurnVariable("EnableTransporter")) == 1)
                                {
                                    this.Model.PackagesInstalling.Add(PackageType.Transporter);
                                }          
                            }
                            if (e.PackageId.Equals("SensorViewMsiOfflineInstall", StringComparison.Ordinal))
                            {
                                e.State = RequestState.None;
                            }                            
                        }
                        else if(Model.GetBurnVariable("OfflineInstall") == "1")
                        {
                            if (e.PackageId.Equals("RetrievePackages", StringComparison.Ordinal))
                            {
                                e.State = RequestState.None;
                            }
                            if (e.PackageId.Equals("SensorViewMsiOfflineInstall", StringComparison.Ordinal))
                            {
                                e.State = RequestState.Repair;
                                this.Model.PackagesInstalling.Add(PackageType.SensorView);
                            }
                        }
                        else
                        {
                            this.Model.Package = e.PackageId;
                        }
                    }
                    else if (this.Mode == InstallMode.Remove)
                    {
                        // Remove marks the download package Absent only when the model reports the
                        // product installed, and never touches the offline MSI.
                        if (e.PackageId.Equals("RetrievePackages", StringComparison.Ordinal))
                        {
                            if (this.Model.SensorViewInstalled)
                            {
                                e.State = RequestState.Absent;
                                this.Model.PackagesInstalling.Add(PackageType.SensorView);
                                // Transporter is listed for removal only when TransporterInstalled
                                // parses to 1.
                                if (Int32.Parse(Model.GetBurnVariable("TransporterInstalled")) == 1)
                                {
                                    this.Model.PackagesInstalling.Add(PackageType.Transporter);
                                }
                            }
                            else // Skip SensorView package removal if it's not installed
                            {
                                e.State = RequestState.None;
                            }
                        }
                        else if(e.PackageId.Equals("SensorViewMsiOfflineInstall", StringComparison.Ordinal))
                        {
                            e.State = RequestState.None;
                        }
                        else
                        {
                            this.Model.Package = e.PackageId;
                        }
                    }
                    else if (this.Mode == InstallMode.Install)
                    {
                        // Prerequisite pass: both main packages are suppressed. IIS installs only
                        // when the framework is not also requested, so with both missing the first
                        // pass installs NetFx48 and ApplyComplete's variable updates make the next
                        // pass install IIS.
                        if (Model.GetBurnVariable("InstallNETFramework") == "1" || Model.GetBurnVariable("IISFeatures") == "0")
                        {
                            if (e.PackageId.Equals("RetrievePackages", StringComparison.Ordinal))
                            {
                                e.State = RequestState.None;
                            }
                            if(e.PackageId.Equals("SensorViewMsiOfflineInstall", StringComparison.Ordinal))
                            {
                                e.State = RequestState.None;
                            }
                            if (Model.GetBurnVariable("IISFeatures") == "0" && Model.GetBurnVariable("InstallNETFramework") == "0" && e.PackageId.Equals("InstallIIS", StringComparison.Ordinal))
                            {
                                e.State = RequestState.Present;
                                this.Model.PackagesInstalling.Add(PackageType.IIS);
                            }
                            if (Model.GetBurnVariable("InstallNETFramework") == "1" && e.PackageId.Equals("NetFx48", StringComparison.Ordinal))
                            {
                                e.State = RequestState.Present;
                                this.Model.PackagesInstalling.Add(PackageType.NetFramework);
                            }
                        }
                        else
                        {
                            // Main pass: online runs install the download package and offline runs
                            // install the offline MSI; OfflineInstall must be exactly "0" or "1",
                            // else only the id is recorded.
                            if (Model.GetBurnVariable("OfflineInstall") == "0")
                            { 
                                if (e.PackageId.Equals("RetrievePackages", StringComparison.Ordinal))
                                {
                                    e.State = RequestState.Present;
                                    this.Model.PackagesInstalling.Add(PackageType.SensorView);

                                    if (Int32.Parse(Model.GetBurnVariable("EnableTransporter")) == 1)
                                    {
                                        this.Model.PackagesInstalling.Add(PackageType.Transporter);
                                    }        
                                }
                                if (e.PackageId.Equals("SensorViewMsiOfflineInstall", StringComparison.Ordinal))
                                {
                                    e.State = RequestState.None;
                                }
                            }
                            else if (Model.GetBurnVariable("OfflineInstall") == "1")
                            {
                                if (e.PackageId.Equals("RetrievePackages", StringComparison.Ordinal))
                                {
                                    e.State = RequestState.None;
                                }
                                if (e.PackageId.Equals("SensorViewMsiOfflineInstall", StringComparison.Ordinal))
                                {
                                    e.State = RequestState.Present;
                                    this.Model.PackagesInstalling.Add(PackageType.SensorView);
                                }
                            }
                            else
                            {
                                this.Model.Package = e.PackageId;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Turns a finished plan straight into apply, except that a cancelled run shuts the UI down
        /// instead.
        /// </summary>
        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            try
            {
                if (this.State == InstallState.Cancelled)
                {
                    WizardBootstrapperApplication.Dispatcher.InvokeShutdown();
                    return;
                }

                this.Model.ApplyAction();
            }
            catch (Exception ex)
            {
                this.Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Switches to the progress page and locks the close button for the apply; setting
        /// CurrentView resets the progress bar and action text before that text is logged.
        /// </summary>
        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            try
            {
                if (this.State == InstallState.Cancelled)
                {
                    e.Result = Result.Cancel;
                }

                this.Model.InstallView.DisableCloseButton();
                this.State = InstallState.Applying;
                this.NextEnabled = false;
                this.BackEnabled = false;
                this.CurrentPage = Pages.Progress;
                this.CurrentView = this.progressView;
                this.Model.LogMessage(LogLevel.Standard, this.progressViewModel.ApplyingActionText);
            }
            catch (Exception ex)
            {
                this.Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// A cancelled run stops the package about to run and shuts the UI dispatcher down.
        /// </summary>
        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            try
            {
                if (State == InstallState.Cancelled)
                {
                    e.Result = Result.Cancel;

                    WizardBootstrapperApplication.Dispatcher.InvokeShutdown();

                    Model.LogMessage(LogLevel.Standard, "Installation canceled.");
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// FinalResult is only written while still 0, so the first failing status wins; for example
        /// statuses 0, 5, 7 leave 5. Model.Package tracks each package up to and including the
        /// first failure.
        /// </summary>
        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            try
            {
                if (State == InstallState.Cancelled)
                {
                    e.Result = Result.Cancel;

                    WizardBootstrapperApplication.Dispatcher.InvokeShutdown();
                    return;
                }

                if (this.Model.FinalResult == 0)
                {
                    this.Model.FinalResult = e.Status;
                    this.Model.Package = e.PackageId;
                    // A nonzero status also records the failed package's display name through
                    // GetPackageType.
                    if (this.Model.FinalResult != 0)
                    {
                        this.Model.FailedPackage = GetPackageType(this.Model.Package);
                    }
                    this.installFinishViewModel.Mode = this.Mode;
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same first-code-wins rule as ExecutePackageComplete, but leaves
        /// FailedPackage unset.
        /// </summary>
        private void Error(object sender, ErrorEventArgs e)
        {
            try
            {
                if (this.Model.FinalResult == 0)
                {
                    this.Model.FinalResult = e.ErrorCode;
                    this.Model.Package = e.PackageId;
                    this.installFinishViewModel.Mode = this.Mode;
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Prunes old logs, records the apply status if nothing failed earlier, and notes whether a
        /// restart is needed. It then shows the finish page, or, after a successful prerequisite
        /// pass with no restart, resets the variables and starts the next pass. For completed runs
        /// it tidies the uninstall entries in the registry.
        /// </summary>
        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            try
            {
                try
                {
                    // Log cleanup errors are caught on their own, so they never stop the finish
                    // handling.
                    DeleteOldLogFiles();
                }
                catch (Exception ex)
                {
                    Model.LogMessage(LogLevel.Error, ex.ToString());
                }
                if (this.Model.FinalResult == 0)
                {
                    this.Model.FinalResult = e.Status;
                }
                // RestartInitiated is treated like RestartRequired, so both lead to the restart
                // wait.
                this.Model.RestartRequired = (e.Restart == ApplyRestart.RestartRequired || e.Restart == ApplyRestart.RestartInitiated);
                this.installFinishViewModel.Mode = this.Mode;
                this.Model.InstallView.EnableCloseButton();
                // A run that installed no prerequisites, needs a restart or failed always ends on
                // the finish page.
                if (!Model.InstallPrereqs || Model.RestartRequired || Model.FinalResult != 0)
                {
                    this.FinishEnabled = true;
                    this.CurrentPage = Pages.InstallFinish;
                    this.CurrentView = this.installFinishView;
                    if (this.Model.RestartRequired)
                    {
                        // Blocks until the user chooses Restart or Finish, or, in quiet mode,
                        // answers the console prompt.
                        WaitForInput(RestartCommand);
                        if (Model.FinalResult == 102)
                        {
                            e.Result = Result.Restart;
                            WizardBootstrapperApplication.Dispatcher.InvokeShutdown();
                        }
                    }
                    else
                    {
                        if (Model.QuietMode)
                        {
                            // Here CancelInstaller only shuts down: the finish view is already
                            // current and no restart is pending, so FinalResult stays as recorded.
                            this.CancelInstaller();
                        }
                    }
                }
                else if (Model.InstallPrereqs)
                {
                    // Cleared so the next pass's PlanPackageBegin fills the list from scratch.
                    this.Model.PackagesInstalling.Clear();
                    this.Model.Package = "";
                    // With these values, the next Install plan installs IIS if this pass installed
                    // only the framework and IIS is still missing, else takes the main-package branch.
                    if (this.Model.GetBurnVariable("InstallNETFramework") != "1")
                    {
                        this.Model.SetBurnVariable("IISFeatures", "1");
                    }
                    this.Model.SetBurnVariable("InstallNETFramework", "0");
                    // Restores the mode saved in StartMode; the return skips the registry clean-up
                    // until the final pass.
                    GetFirstPage();
                    return;
                }

                // Under the 32-bit view of the machine uninstall key, deletes every subkey whose
                // DisplayName equals this bundle's WixBundleName but whose name is not this
                // bundle's provider key; for example of two entries with the same name, only the
                // other one goes. Registry errors fall to the outer catch.
                if (this.Model.RelatedBundleInstalled)
                {
                    // Remove SensorViewBootstrapper entry from Add/Remove Programs on new installs/upgrades/removals
                    RegistryKey uninstallProgramsListSW = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                    foreach (string subKey in uninstallProgramsListSW.GetSubKeyNames())
                    {
                        RegistryKey uninstallKey = uninstallProgramsListSW.OpenSubKey(subKey);
                        Object displayName = uninstallKey.GetValue("DisplayName", "", RegistryValueOptions.None);
                        uninstallKey.Close();
                        if (subKey != Model.GetBurnVariable("WixBundleProviderKey") && displayName.ToString() == Model.GetBurnVariable("WixBundleName"))
                        {
                            uninstallProgramsListSW.DeleteSubKey(subKey);
                        }
                    }

                    uninstallProgramsListSW.Close();
                }
                
                // After a failed non-remove run with IISFeatures 1, marks the matching uninstall
                // entry with SystemComponent 1 so it is hidden from the program list. A missing
                // value reads as the empty string through the default, so an entry already holding
                // any value, even 0, is left alone.
                if(Int32.Parse(this.Model.GetBurnVariable("IISFeatures")) == 1 && this.Mode != InstallMode.Remove && this.Model.FinalResult != 0)
                {
                    // Remove SensorView entry from Add/Remove Programs on failed upgrade                    
                    RegistryKey uninstallProgramsListSW = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                    foreach (string subKey in uninstallProgramsListSW.GetSubKeyNames())
                    {
                        RegistryKey uninstallKey = uninstallProgramsListSW.OpenSubKey(subKey, true);
                        Object displayName = uninstallKey.GetValue("DisplayName", "", RegistryValueOptions.None);
                        Object systemComponent = uninstallKey.GetValue("SystemComponent", "", RegistryValueOptions.None);
                        if (displayName.ToString() == "SensorView" && systemComponent.ToString() == "")
                        {
                            uninstallKey.SetValue("SystemComponent", 1, RegistryValueKind.DWord);
                        }
                        uninstallKey.Close();
                    }

                    uninstallProgramsListSW.Close();
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Copies the overall percentage into the progress view model and answers Result.Cancel
        /// once the run is cancelled.
        /// </summary>
        private void ProgressChanged(object sender, ProgressEventArgs e)
        {
            if (this.State == InstallState.Cancelled)
            {
                e.Result = Result.Cancel;
            }

            this.progressViewModel.ProgressPercentage = e.OverallPercentage;
        }

        /// <summary>
        /// Same first-code-wins rule; the failed name comes from the last package id the other
        /// handlers stored in Model.Package.
        /// </summary>
        private void UnregisterComplete(object sender, UnregisterCompleteEventArgs e)
        {
            try
            {
                if (this.Model.FinalResult == 0)
                {
                    this.Model.FinalResult = e.Status;
                    if (this.Model.FinalResult != 0)
                    {
                        this.Model.FailedPackage = GetPackageType(this.Model.Package);
                    }
                    this.installFinishViewModel.Mode = this.Mode;
                }
            }
            catch (Exception ex)
            {
                Model.LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs synchronously on the UI thread, so every command's CanExecute is
        /// re-read before this returns; all seven commands must already exist.
        /// </summary>
        private void Refresh()
        {
            WizardBootstrapperApplication.Dispatcher.Invoke(() =>
            {
                ((DelegateCommand)this.InstallCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.ModifyCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.CancelCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.BackCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.NextCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.FinishCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)this.RestartCommand).RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Connects the ten engine events to the handlers above; it is called from the constructor
        /// before any plan can start.
        /// </summary>
        private void WireUpEventHandlers()
        {
            this.Model.BootstrapperApplication.PlanRelatedBundle += new EventHandler<PlanRelatedBundleEventArgs>(this.PlanRelatedBundle);
            this.Model.BootstrapperApplication.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(this.PlanPackageBegin);
            this.Model.BootstrapperApplication.PlanComplete += new EventHandler<PlanCompleteEventArgs>(this.PlanComplete);
            this.Model.BootstrapperApplication.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(this.ApplyComplete);
            this.Model.BootstrapperApplication.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(this.ApplyBegin);
            this.Model.BootstrapperApplication.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(this.ExecutePackageBegin);
            this.Model.BootstrapperApplication.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(this.ExecutePackageComplete);
            this.Model.BootstrapperApplication.Error += new EventHandler<ErrorEventArgs>(this.Error);
            this.Model.BootstrapperApplication.Progress += new EventHandler<ProgressEventArgs>(this.ProgressChanged);
            this.Model.BootstrapperApplication.UnregisterComplete += new EventHandler<UnregisterCompleteEventArgs>(this.UnregisterComplete);
        }
        #endregion
    }
}
