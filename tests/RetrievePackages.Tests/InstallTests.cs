using System;
using System.IO;
using Xunit;

namespace RetrievePackages.Tests
{
    public class InstallTests : IDisposable
    {
        private const string SensorViewDev = "/v1/updates/SensorView/Dev/svsetup/app_package/latest/SensorView.Installer-dev.msi";
        private const string TransporterTesting = "/v1/updates/odin/Testing/Transporter/app_package/latest/Transporter.msi";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, products
        /// file and server, and Dispose removes them.
        /// </summary>
        private readonly StandIns standIns = new StandIns();

        public void Dispose() => standIns.Dispose();

        [Fact]
        public void InstallsSensorViewFromItsChannelWithTheDefaultSettings()
        {
            standIns.Serve(SensorViewDev, StandIns.StandInMsi("SensorView.msi"));

            Assert.Equal(0, standIns.Run("--sensorview-update-channel", "Dev", "--quiet-mode"));

            string log = standIns.Log;
            Assert.Contains("Downloading  version of SensorView from Dev channel.", log);
            // With only the channel given, the defaults show up as properties: Default Web Site,
            // every IP address, port 443, SSLCERT=1. The package path is joined with a backslash,
            // while the msiexec log path comes from Path.Combine.
            Assert.Contains("Msiexec launched with args: /i \"" + standIns.Work + "\\SensorView.Installer-dev.msi\" /quiet " +
                "SITENAME=\"Default Web Site\" IPADDRESS=\"*\" ASSIGNEDPORT=\"443\" COMPANYFOLDER=\"\\Contoso Lighting\" ARPSYSTEMCOMPONENT=1 " +
                "/L*v \"" + Path.Combine(standIns.Work, "SensorViewInstallation.log") + "\" SSLCERT=1", log);
            Assert.Contains("Success: Installing SensorView product using msiexec returned exit code 0", log);
            // The log only exists if the msiexec found on PATH really ran and wrote its command
            // line there.
            Assert.Contains("msiexec /i", File.ReadAllText(Path.Combine(standIns.Work, "SensorViewInstallation.log")));
            Assert.Contains(StandIns.SensorViewProductCode, standIns.InstalledProducts);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithoutALogFileTheLogIsRetrievePackagesLogInTheFolderGivenOrTheCurrentOne(bool giveTheFolder)
        {
            standIns.Serve(StandIns.SensorViewStable, StandIns.StandInMsi("SensorView.msi"));
            // false leaves out --log-location, so the program falls back to RetrievePackages.log
            // in its working folder, Work. true names Work itself. Both cases land on LogPath,
            // which Log reads.
            standIns.LogLocation = giveTheFolder ? standIns.Work : null;

            Assert.Equal(0, standIns.Run("--quiet-mode"));

            Assert.Contains("Success: Installing SensorView product using msiexec returned exit code 0", standIns.Log);
            Assert.Contains("msiexec /i", File.ReadAllText(Path.Combine(standIns.Work, "SensorViewInstallation.log")));
            Assert.Contains(StandIns.SensorViewProductCode, standIns.InstalledProducts);
        }

        [Fact]
        public void MsiexecLogsBesideALogFileNamedOtherwiseAndNotIntoIt()
        {
            standIns.Serve(StandIns.SensorViewStable, StandIns.StandInMsi("SensorView.msi"));
            // Here --log-location names a file, not a folder. The program logs into that file,
            // while msiexec's log still goes beside it.
            standIns.LogLocation = Path.Combine(standIns.Work, "install.log");

            Assert.Equal(0, standIns.Run("--quiet-mode"));

            string log = File.ReadAllText(standIns.LogLocation);
            Assert.StartsWith("Retrieving SensorView package...", log);
            Assert.Contains("/L*v \"" + Path.Combine(standIns.Work, "SensorViewInstallation.log") + "\"", log);
            Assert.Contains("msiexec /i", File.ReadAllText(Path.Combine(standIns.Work, "SensorViewInstallation.log")));
        }

        [Fact]
        public void InstallsTransporterBesideSensorViewWithTheChosenFeaturesAndSite()
        {
            standIns.Serve(StandIns.SensorViewStable, StandIns.StandInMsi("SensorView.msi"));
            standIns.Serve(TransporterTesting, StandIns.StandInMsi("Transporter.msi"));

            // Each option maps onto an MSI property below: --install-com-kit sets commissioning to
            // 1 and --uninstall-plugins sets plugins to 0. SSLCERT turns 0 here, against 1 with
            // the defaults.
            Assert.Equal(0, standIns.Run("--install-transporter", "--transporter-update-channel", "Testing",
                "--install-com-kit", "--uninstall-plugins", "--sitename", "Site \"A\"", "--ip-address", "127.0.0.1",
                "--assigned-port", "8443", "--destination-location", "/opt/lighting"));

            string log = standIns.Log;
            // A double quote inside a property value is doubled, as msiexec requires, so Site "A"
            // becomes "Site ""A""".
            Assert.Contains("SITENAME=\"Site \"\"A\"\"\" IPADDRESS=\"127.0.0.1\" ASSIGNEDPORT=\"8443\" COMPANYFOLDER=\"/opt/lighting\" " +
                "ENABLE_FEATURE_COMMISSIONING=1 ENABLE_FEATURE_PLUGINS=0 ARPSYSTEMCOMPONENT=1 ", log);
            Assert.Contains("SSLCERT=0", log);
            Assert.Contains("/i \"" + standIns.Work + "\\Transporter.msi\" /quiet INSTALLFOLDER=\"/opt/lighting\\Transporter\" " +
                "/L*v \"" + Path.Combine(standIns.Work, "TransporterInstallation.log") + "\"", log);
            Assert.Contains(StandIns.SensorViewProductCode, standIns.InstalledProducts);
            Assert.Contains(StandIns.TransporterProductCode, standIns.InstalledProducts);
        }

        [Fact]
        public void AFailedDownloadInQuietModeEndsWithTheExceptionsHResult()
        {
            // Nothing is served, so FotaServerUrl still points at port 1 and the download fails.
            // Main's failure value has a low byte of 0, which a plain exit status would report as
            // success.
            int result = standIns.RunForResult("--quiet-mode");

            Assert.Equal(new Exception().HResult, result);
            string log = standIns.Log;
            Assert.Contains("System.Exception: SensorView failed to download.", log);
            Assert.DoesNotContain("Installing SensorView...", log);
            Assert.False(File.Exists(Path.Combine(standIns.Work, "SensorView.Installer-stable.msi")));
        }

        [Fact]
        public void APackageThatMsiexecCannotInstallEndsWithAnError()
        {
            standIns.Serve(StandIns.SensorViewStable, "not a package");

            // --install-transporter is given to show that a SensorView failure ends the run before
            // Transporter is retrieved.
            int result = standIns.RunForResult("--quiet-mode", "--install-transporter");

            Assert.Equal(new Exception().HResult, result);
            string log = standIns.Log;
            // msiexec's 1620, of which a Linux exit status keeps the low byte.
            Assert.Contains("Failed: Installing SensorView product using msiexec returned exit code " + 1620 % 256, log);
            Assert.Contains("SensorView failed to install.", log);
            Assert.DoesNotContain("Retrieving Transporter package...", log);
            Assert.False(File.Exists(Path.Combine(standIns.Work, "SensorView.Installer-stable.msi")));
            // The failed package is deleted and no product code is recorded.
            Assert.Equal("", standIns.InstalledProducts);
        }
    }
}
