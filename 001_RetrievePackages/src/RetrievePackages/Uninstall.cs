/*
 * Uninstalls SensorView or Transporter. It asks the Windows Installer COM object for every product
 * code registered under the product's upgrade code, then runs msiexec /x quietly on each code in
 * turn, with a verbose log named by MsiexecLogPath. Any failure, including a nonzero msiexec exit,
 * surfaces as one exception that names the product.
 */
using System;
using System.Diagnostics;
using WindowsInstaller;

namespace RetrievePackages
{
	partial class RetrievePackages
	{
		public static void UninstallProduct(Options options, string product)
		{
			try
			{
				// Any name other than sensorview, in any letter case, selects the Transporter
				// upgrade code.
				string upgradeCode = product.ToLower() == "sensorview" ? Constants.SVUpgradeCode : Constants.TransporterUpgradeCode;
				Installer installer = (Installer)Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
				StringList productCodes = installer[upgradeCode];

				if (productCodes.Count == 0)
				{
					Console.WriteLine(product + " is not installed, nothing to uninstall.");
					return;
				}

				foreach (string productCode in productCodes)
				{
					Console.WriteLine("Uninstalling " + product + "...");

					Process proc = new Process();
					proc.StartInfo.FileName = "msiexec";
					proc.StartInfo.Arguments = "/x " + productCode + " /quiet " +
						"/L*v \"" + MsiexecLogPath(options, product + "Uninstallation") + "\"";
					Console.WriteLine("Msiexec launched with args: " + proc.StartInfo.Arguments);
					proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					proc.Start();
					proc.WaitForExit();
					int exitCode = proc.ExitCode;
					proc.Close();

					// The first nonzero exit ends the loop, so any later product codes stay
					// installed.
					if (exitCode != 0)
					{
						Console.WriteLine("Failed: Uninstalling {0} product using msiexec returned exit code {1}", product, exitCode);
						throw new Exception(string.Format("Failed: Uninstalling {0} product using msiexec returned exit code {1}", product, exitCode));
					}

					Console.WriteLine("Success: Uninstalling {0} product using msiexec returned exit code {1}", product, exitCode);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(product + " failed to uninstall.", ex);
			}
		}
	}
}
