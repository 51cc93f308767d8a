/*
 * Runs the managed bootstrapper on Burn's thread. It builds the shared model, routes detection
 * events to it, starts detection and waits briefly for detected variables. Arguments either set
 * Burn variables or must repeat the launch action, and the action plus the installed flag choose
 * an install mode or an error code in Model.FinalResult. Quiet runs only log and cancel, while UI
 * runs show the window and any prompt. A zero result starts prerequisites, the dispatcher loop
 * blocks, and Engine.Quit always reports FinalResult.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WizardBA.Models;
using WizardBA.ViewModels;
using WizardBA.Views;

// Burn's managed host creates this class, from the assembly that BootstrapperCore.config names.
[assembly: BootstrapperApplication(typeof(WizardBA.WizardBootstrapperApplication))]

namespace WizardBA
{
    public class WizardBootstrapperApplication : BootstrapperApplication
    {
        private static BootstrapperApplicationModel Model;
        private static InstallViewModel ViewModel;

        /// <summary>
        /// This is the dispatcher of the thread Run executes on, published statically so other code
        /// can post work to it. It is also the loop that Run blocks on below.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        protected override void Run()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;

            // Init models and view models
            Model = new BootstrapperApplicationModel(this);
            try
            {
                // All three detection events go to one handler. They are wired before
                // Engine.Detect so no callback raised during detection is missed.
                Model.RelationType = Command.Relation;
                Model.BootstrapperApplication.DetectRelatedBundle += Model.DetectRelatedBundle;
                Model.BootstrapperApplication.DetectPriorBundle += Model.DetectRelatedBundle;
                Model.BootstrapperApplication.DetectUpdate += Model.DetectRelatedBundle;
                Engine.Detect(); // Detect and configure bundle state variables
                // Quiet means any display level other than Full or Passive, such as None. In that
                // case no window is shown and messages only go to the log.
                Model.QuietMode = !(Command.Display == Display.Full || Command.Display == Display.Passive);

                // Get output of burn variable (detect array, etc...) before Engine exits
                var timeout = DateTime.Now;
                // Polls every 100 ms, at most about 50 times, until NETFRAMEWORK48 has a value or
                // 5 seconds pass. Execution continues either way.
                while (Model.GetBurnVariable("NETFRAMEWORK48") == null && DateTime.Now < timeout.AddSeconds(5))
                {
                    // Do not continue until the Burn variable is populated
                    Model.LogMessage(LogLevel.Verbose, "Waiting for burn variable to populate...");
                    System.Threading.Thread.Sleep(100);
                }

                // Only the integer 1 counts as installed. A missing or non-numeric value throws
                // into the catch below, which ends the run with that exception's HResult.
                Model.SensorViewInstalled = int.Parse(Model.GetBurnVariable("SensorViewInstalled")) == 1;
                ViewModel = new InstallViewModel(Model, Engine);

                Model.InstallView = new InstallView(ViewModel);
             
                // Starts from the action Burn parsed, which the argument checks below may change
                // to Unknown.
                LaunchAction action = Command.Action;
                string errorMessage = "";
                string errorTitle = "";

                // Add support for installation bundle config variables
                if (Command.GetCommandLineArgs().Length >= 1)
                {

                    foreach (var arg in Command.GetCommandLineArgs())
                    {
                        // Each argument is split on '='. "Name=Value" gives two parts and a bare
                        // switch gives one, while "a=b=c" gives three and matches neither branch,
                        // so it is skipped.
                        var valueCommand = arg.Split(new[] { '=' });

                        if (valueCommand.Length == 2)
                        {
                            // Validation for burn variable name
                            if (Model.GetBurnVariable(valueCommand[0]) == null)
                            {
                                // The first name that is not an existing Burn variable stops the
                                // scan, and pairs set before it stay set.
                                errorTitle = "Invalid Command";
                                errorMessage = $"{arg} is not a valid action command.";
                                action = LaunchAction.Unknown;
                                break;
                            }
                                
                            Model.SetBurnVariable(valueCommand[0], valueCommand[1]);
                        }
                        else if (valueCommand.Length == 1)
                        {
                            // Validation for command
                            string actionCmd = valueCommand[0].TrimStart(new[] { '/' });
                            // A bare switch passes only if, without its leading slashes, it names
                            // the already-parsed action, ignoring case. With action Install,
                            // "/install" passes but "/repair" turns the action into Unknown.
                            if (!action.ToString().Equals(actionCmd, StringComparison.OrdinalIgnoreCase))
                            {
                                errorTitle = "Invalid Command";
                                errorMessage = $"{arg} is not a valid action command.";
                                action = LaunchAction.Unknown;
                                break;
                            }
                        }
                    }
                }

                // Based on command set the action to the different pages
                switch (action)
                {
                    case LaunchAction.Install:
                        // The mode is set only when nothing is installed. If the product is
                        // already installed and the UI is shown, no mode is set here and no error
                        // is recorded.
                        if (!Model.SensorViewInstalled)
                        {
                            ViewModel.Mode = InstallViewModel.InstallMode.Install;
                        }
                        else if (Model.QuietMode)
                        {
                            errorTitle = "Invalid Command";
                            errorMessage = $"SensorView is already installed, can't install. Try using /modify instead.";
                            // Result 3 marks an invalid command: quiet runs log the message and
                            // cancel, and UI runs show it in a dialog.
                            Model.FinalResult = 3;
                        }
                        break;
                    case LaunchAction.Uninstall:
                        if (Model.SensorViewInstalled)
                        {
                            // Do not uninstall transporter if it is installed
                            if (Model.GetBurnVariable("TransporterInstalled") == "1")
                            {
                                // When TransporterInstalled is "1", EnableTransporter becomes "0";
                                // for any other value it is cleared to an empty string.
                                Model.SetBurnVariable("EnableTransporter", "0");
                            }
                            else
                            {
                                Model.SetBurnVariable("EnableTransporter", "");
                            }

                            ViewModel.Mode = InstallViewModel.InstallMode.Remove;
                        }
                        else if (Model.QuietMode)
                        {
                            errorTitle = "Invalid Command";
                            errorMessage = $"SensorView is NOT installed, can't uninstall.";
                            Model.FinalResult = 3;
                        }
                        break;
                    case LaunchAction.Modify:
                        if (Model.SensorViewInstalled)
                        {
                            ViewModel.Mode = InstallViewModel.InstallMode.Modify;
                        }
                        else if (Model.QuietMode)
                        {
                            errorTitle = "Invalid Command";
                            errorMessage = $"SensorView is NOT installed, can't modify. Try using /install instead.";
                            Model.FinalResult = 3;
                        }
                        break;
                    case LaunchAction.Repair:
                        if (Model.SensorViewInstalled)
                        {
                            ViewModel.Mode = InstallViewModel.InstallMode.Repair;
                        }
                        else if (Model.QuietMode)
                        {
                            errorTitle = "Invalid Command";
                            errorMessage = $"SensorView is NOT installed, can't repair. Try using /install instead.";
                            Model.FinalResult = 3;
                        }
                        break;
                    case LaunchAction.Help:
                        // Result 9 marks a help request, so the help text is logged in quiet mode
                        // or shown in an information prompt.
                        Model.FinalResult = 9;
                        break;
                    // Unknown, and any action not listed above such as Layout, ends here with
                    // result 3 and the help text appended after a blank line.
                    default:
                        Model.FinalResult = 3;
                        errorMessage += "\n\n" + Model.HelpOptions;
                        break;
                }

                if (Model.QuietMode)
                {
                    Model.LogMessage(LogLevel.Verbose, "Running the WizardBA with command line...");
                    // Any nonzero result ends a quiet run: the message is logged and the installer
                    // cancelled.
                    if (Model.FinalResult != 0)
                    {
                        if (Model.FinalResult == 3)
                        {
                            Model.LogMessage(LogLevel.Standard, errorMessage);
                        }
                        else if (Model.FinalResult == 9)
                        {
                            // Launch Action is help
                            Model.LogMessage(LogLevel.Standard, Model.HelpOptions);
                        }

                        // Close the UI if there is an error
                        ViewModel.CancelInstaller();
                    }
                }
                else
                {
                    Model.LogMessage(LogLevel.Verbose, "Running the WizardBA with UI");
                    // Page set up, shows the UI
                    ViewModel.SetFirstPage();
                    Model.InstallView.Show();

                    // Error dialog boxes
                    if (Model.FinalResult != 0)
                    {
                        // Corner case for when the engine gets quit due to exception and quiet mode it uses invalid command result for final result
                        if (Model.FinalResult == 3)
                        {
                            ViewModel.InstallationPrompt(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.Yes);
                        }
                        else if (Model.FinalResult == 9)
                        {
                            ViewModel.InstallationPrompt(Model.HelpOptions, "Help Options", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
                        }
                        else
                        {
                            ViewModel.InstallationPrompt(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.Yes);
                        }
                    }
                }

                // This stays true unless InstallPrerequisites returns false, and only a true value
                // lets the dispatcher loop run.
                bool shouldQuit = true;

                // Only install prerequisites when the final result is success
                if (Model.FinalResult == 0)
                {
                    shouldQuit = ViewModel.InstallPrerequisites();
                }

                // Checking HasShutdownStarted skips the loop if shutdown has already begun, for
                // instance through a cancel.
                if (shouldQuit && !Dispatcher.HasShutdownStarted)
                {
                    Dispatcher.Run();
                }

                Model.LogMessage(LogLevel.Standard, ViewModel.installFinishViewModel.ResultMessage);

            }
            catch (Exception ex)
            {
                // Any exception from setup or the loop is logged in full, and its HResult becomes
                // the result.
                Model.LogMessage(LogLevel.Error, ex.ToString());
                Model.FinalResult = ex.HResult;
            }
            
            // Reached on every path, this hands FinalResult to Burn: 0, 3 or 9 from the checks
            // above, or an exception's HResult.
            Engine.Quit(Model.FinalResult);
        }
    }
}
