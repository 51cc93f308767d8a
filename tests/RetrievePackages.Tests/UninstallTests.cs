/*
 * Checks removal through the program's --uninstall and --uninstall-transporter options. Where a
 * product must first exist, the test installs it in an earlier run. Each test then reads the
 * msiexec /x command lines in the log and the products file left behind.
 */
using System;
using System.IO;
using Xunit;

namespace RetrievePackages.Tests
{
    public class UninstallTests : IDisposable
    {
        private readonly StandIns standIns = new StandIns();

        public void Dispose() => standIns.Dispose();

        [Fact]
        public void RemovesSensorViewAndTransporter()
        {
            standIns.Serve(StandIns.SensorViewStable, StandIns.StandInMsi("SensorView.msi"));
            standIns.Serve(StandIns.TransporterStable, StandIns.StandInMsi("Transporter.msi"));
            Assert.Equal(0, standIns.Run("--install-transporter", "--quiet-mode"));

            // Both options together remove both products in one run.
            Assert.Equal(0, standIns.Run("--uninstall", "--uninstall-transporter", "--quiet-mode"));

            string log = standIns.Log;
            Assert.Contains("Msiexec launched with args: /x " + StandIns.TransporterProductCode + " /quiet /L*v \"" +
                Path.Combine(standIns.Work, "TransporterUninstallation.log") + "\"", log);
            Assert.Contains("Msiexec launched with args: /x " + StandIns.SensorViewProductCode + " /quiet /L*v \"" +
                Path.Combine(standIns.Work, "SensorViewUninstallation.log") + "\"", log);
            // Transporter must be removed before the SensorView it was installed beside.
            Assert.True(log.IndexOf("Uninstalling Transporter") < log.IndexOf("Uninstalling SensorView"));
            Assert.Contains("Success: Uninstalling SensorView product using msiexec returned exit code 0", log);
            // An empty products file means both product codes were dropped by the msiexec on PATH.
            Assert.Equal("", standIns.InstalledProducts);
        }

        [Fact]
        public void AnInstallCanRemoveTransporterAndKeepSensorView()
        {
            standIns.Serve(StandIns.SensorViewStable, StandIns.StandInMsi("SensorView.msi"));
            standIns.Serve(StandIns.TransporterStable, StandIns.StandInMsi("Transporter.msi"));
            Assert.Equal(0, standIns.Run("--install-transporter", "--quiet-mode"));

            // Without --uninstall, this option removes Transporter alone, and SensorView's code
            // stays in the products file.
            Assert.Equal(0, standIns.Run("--uninstall-transporter", "--quiet-mode"));

            Assert.Contains("Success: Installing SensorView product", standIns.Log);
            Assert.Contains("/x " + StandIns.TransporterProductCode, standIns.Log);
            Assert.Contains(StandIns.SensorViewProductCode, standIns.InstalledProducts);
            Assert.DoesNotContain(StandIns.TransporterProductCode, standIns.InstalledProducts);
        }

        [Fact]
        public void RemovingWhatIsNotInstalledLogsItAndSucceeds()
        {
            // Nothing was installed, so no products file exists and the lookup under the upgrade
            // code finds no product codes. The run still exits 0.
            Assert.Equal(0, standIns.Run("--uninstall", "--quiet-mode"));

            Assert.Contains("SensorView is not installed, nothing to uninstall.", standIns.Log);
            // msiexec is never started when no product code is found.
            Assert.DoesNotContain("Msiexec launched", standIns.Log);
        }
    }
}
