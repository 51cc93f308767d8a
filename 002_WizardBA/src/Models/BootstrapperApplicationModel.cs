/*
 * Holds the installer's shared state and routes planning, applying, logging and string variables
 * through the Burn engine of the bootstrapper application given to the constructor. The
 * constructor creates an event aggregator and builds the help text, which reads the OfflineInstall
 * variable, so the engine must be reachable at construction. A view has to assign WindowHandle
 * before GetWindow is called. The detect handlers set RelatedBundleInstalled, and
 * GetTextOfPackagesInstalling turns the set of packages being installed into a readable list.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Security.Principal;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WizardBA.Views;

namespace WizardBA.Models
{
    class Bundle { }
    class Feature { }
    class Package { }
}

namespace WizardBA
{
    public enum PackageType
    {
        NetFramework,
        IIS,
        SensorView,
        Transporter,
        Unknown
    }
}

namespace WizardBA.Models
{
    public class BootstrapperApplicationModel
    {
        #region PublicFields
        public RelationType RelationType { get; set; }
        /// <summary>
        /// Being a set, each package type appears at most once; InstallPrereqs and
        /// GetTextOfPackagesInstalling both read it.
        /// </summary>
        public HashSet<PackageType> PackagesInstalling = new HashSet<PackageType>();
        public bool RelatedBundleInstalled = false;
        #endregion
        #region PrivateFields
        private bool sensorviewInstalled = false;
        private bool quietMode = false;
        private string package = "";
        #endregion
        #region Initializer
        public BootstrapperApplicationModel(WizardBootstrapperApplication bootstrapperApplication)
        {
            BootstrapperApplication = bootstrapperApplication;
            // Stays zero until a view assigns its real handle, which GetWindow and ApplyAction
            // then use.
            WindowHandle = IntPtr.Zero;
            Aggregator = new EventAggregator();
            SetHelpOptions();
        }
        #endregion
        #region PublicProperties
        public IntPtr WindowHandle { private get; set; }
        public EventAggregator Aggregator { get; private set; }
        public WizardBootstrapperApplication BootstrapperApplication { get; private set; }
        public int FinalResult { get; set; } = 0;
        public bool RestartRequired { get; set; } = false;
        public InstallView InstallView { get; set; }
        public string HelpOptions { get; private set; }
        public string FailedPackage { get; set; }
        public bool QuietMode
        {
            get { return quietMode;  }
            set
            { 
                // The Burn variable is written only when the value changes, so assigning the
                // current value does nothing; it receives "1" or "0".
                if (quietMode != value)
                {
                    quietMode = value;
                    if (quietMode)
                        SetBurnVariable("QuietMode", "1");
                    else
                        SetBurnVariable("QuietMode", "0");
                }
            }
        }
        public string Package
        {
            get { return package; }
            set
            {
                if (package != value)
                {
                    package = value;
                }
            }
        }
        public bool UserIsRunningAsAdmin
        {
            get
            {
                // Queries the current process identity on every read; nothing is cached.
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        public bool InstallPrereqs
        {
            get
            {
                // True when .NET Framework or IIS is in the set, for example {IIS, SensorView}
                // gives true and {SensorView} gives false.
                return PackagesInstalling.Contains(PackageType.NetFramework) || PackagesInstalling.Contains(PackageType.IIS);
            }
        }
        public bool SensorViewInstalled
        {
            get { return sensorviewInstalled; }
            set
            {
                if(sensorviewInstalled != value)
                {
                    sensorviewInstalled = value;
                }
            }
        }
        #endregion
        #region PublicMethods
        public Window GetWindow()
        {
            var source = HwndSource.FromHwnd(WindowHandle);
            // Gives null when the root visual of that handle is not a Window.
            return source.RootVisual as Window;
        }
        public void PlanAction(LaunchAction action)
        {
            BootstrapperApplication.Engine.Plan(action);
        }
        public void ApplyAction()
        {
            // Passes the stored handle to the engine as the parent window for Apply.
            BootstrapperApplication.Engine.Apply(WindowHandle);
        }
        public void LogMessage(LogLevel logLevel, string message)
        {
            BootstrapperApplication.Engine.Log(logLevel, message);
            // In quiet mode, messages at Standard level are also echoed to the console; other
            // levels go only to the engine log.
            if (QuietMode && logLevel == LogLevel.Standard) System.Console.WriteLine(message);
        }
        public void SetBurnVariable(string variableName, string value)
        {
            BootstrapperApplication.Engine.StringVariables[variableName] = value;
        }
        public string GetBurnVariable(string variableName)
        {
            try
            {
                // Reading an unknown variable throws, and the catch turns that into null, so
                // callers should compare against null.
                return BootstrapperApplication.Engine.StringVariables[variableName];
            }
            catch
            {
                return null;
            }
        }
        #endregion
        #region PrivateMethods
        private void SetHelpOptions()
        {
            string offline = "";
            string online = "";

            // The Transporter options appear only when OfflineInstall is exactly "0"; an unset
            // variable gives null here and leaves both empty.
            if (GetBurnVariable("OfflineInstall") == "0")
            {
                offline = "[TransporterChannel=VALUE] ";
                online = "[EnableTransporter=VALUE] ";
            }
            HelpOptions = "< > = required\n[ ] = optional\n{ } = default\n\n" +
                "[/quiet] [{/install}|/uninstall|/modify|/repair|/help] [ProxyHost=VALUE] [ProxyPort=VALUE] [ProxyUsername=VALUE] [ProxyPassword=VALUE] " +
                $"[UpdateChannel=VALUE] {offline}[SiteName=VALUE] [IpAddress=VALUE] [AssignedPort=VALUE] [EnablePlugins=VALUE] [EnableCommissioning=VALUE] " +
                $"{online}[DestinationLocation=VALUE] [UpdateNetFramework=VALUE] [InstallIIS=VALUE]";
        }
        public string GetTextOfPackagesInstalling()
        {
            HashSet<PackageType> packages = PackagesInstalling;

            string text = "";
            int length = packages.Count;
            int idx = 1;

            foreach (PackageType item in packages)
            {
                string packageName = item.ToString();
                // Only .NET Framework gets a display name; every other type uses its enum name as
                // is.
                if (item == PackageType.NetFramework)
                    packageName = ".NET Framework 4.8";

                // Joins names into English, so one item gives "IIS", two give ".NET Framework 4.8
                // and IIS", three give "A, B, and C", and an empty set gives "". The order follows
                // the HashSet's enumeration.
                if (idx == 1)
                    text = text + packageName;
                else if (idx == 2 && idx == length)
                    text = text + " and " + packageName;
                else if (idx == length)
                    text = text + ", and " + packageName;
                else
                    text = text + ", " + packageName;
                idx++;
            }

            return text;
        }
        public void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            try
            {
                // The three overloads share the same logic for different detect events; the event
                // arguments are not read, only the current RelationType.
                if (RelationType == RelationType.None)
                {
                    this.RelatedBundleInstalled = true;
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(LogLevel.Error, ex.ToString());
            }
        }
        public void DetectRelatedBundle(object sender, DetectPriorBundleEventArgs e)
        {
            try
            {
                if (RelationType == RelationType.None)
                {
                    this.RelatedBundleInstalled = true;
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(LogLevel.Error, ex.ToString());
            }
        }
        public void DetectRelatedBundle(object sender, DetectUpdateEventArgs e)
        {
            try
            {
                if (RelationType == RelationType.None)
                {
                    this.RelatedBundleInstalled = true;
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(LogLevel.Error, ex.ToString());
            }
        }
        #endregion
    }
}
