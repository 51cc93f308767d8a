/*
 * Downloads the SensorView and Transporter installer packages over HTTPS and runs msiexec on them,
 * or calls UninstallProduct for them. Main parses the command line, sends all console output to a
 * log file, copies any proxy settings into ProxyConfig, and then picks the install or uninstall
 * order. InstallProduct first calls DownloadFiles, which builds the package URL from channel and
 * product, streams it into the current directory with resume and retries, and returns the file
 * path; msiexec is then run on that file with properties taken from Options. Failures travel up as
 * exceptions, and Main turns the caught one's HResult into the exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using CommandLine;
using WindowsInstaller;

namespace RetrievePackages
{
	partial class RetrievePackages
	{
		/// <summary>
		/// Milliseconds allowed for each read or write on the response stream; it does not cap the
		/// whole download, so a slow but steady transfer keeps going.
		/// </summary>
		private static int READWRITETIMEOUT = 5000;

		private static int Main(string[] args)
		{
			int exitCode = 0;
			try
			{
				// Parser.Default prints its own help and error text; the lambdas below only decide
				// the work to do and the exit code.
				var parserResult = Parser.Default.ParseArguments<Options>(args);
				// Parsing all passed args
				parserResult
					.WithParsed(options =>
					{
						// A missing log option, or one naming an existing directory, gets
						// RetrievePackages.log appended; anything else is taken as the log file
						// path itself. With no option, Path.Combine("", name) leaves a relative
						// file in the current directory, and MsiexecLogPath relies on the
						// "RetrievePackages" substring to derive msiexec log names.
						if (string.IsNullOrEmpty(options.LogPath) || Directory.Exists(options.LogPath))
						{
							options.LogPath = Path.Combine(options.LogPath ?? "", "RetrievePackages.log");
						}
						// StreamWriter truncates an existing log, and AutoFlush writes each line
						// at once so the log is complete even when an exception ends the run;
						// stdout and stderr both go here from now on, including what Main's catch
						// writes.
						StreamWriter sw = new StreamWriter(options.LogPath) { AutoFlush = true };
						Console.SetOut(sw);
						Console.SetError(sw);

						// Port and credentials are copied only together with a host, since
						// ProxyConfig.UseProxy is keyed on Hostname alone.
						if (!string.IsNullOrEmpty(options.Hostname))
						{
							ProxyConfig.Hostname = options.Hostname;
							ProxyConfig.Port = options.ProxyPort;
							ProxyConfig.Username = options.Username;
							ProxyConfig.Password = options.Password;
						}

						// Any run without --uninstall installs SensorView first, then handles
						// Transporter; --uninstall-transporter wins over --install-transporter
						// when both are set.
						if (!options.Uninstall)
						{
							// Check if user wants to install both products
							InstallProduct(options, options.SensorViewUpdateChannel, "SensorView");
							if (options.UninstallTransporter)
							{
								UninstallProduct(options, "Transporter");
							}
							else if (options.InstallTransporter)
							{
								InstallProduct(options, options.TransporterUpdateChannel, "Transporter");
							}
						}
						else
						{
							// Removal goes in reverse order: Transporter, when asked, before
							// SensorView.
							if (options.UninstallTransporter)
							{
								UninstallProduct(options, "Transporter");
							}
							
							UninstallProduct(options, "SensorView");
						}
					})
					.WithNotParsed(es =>
					{
						// Console output is not redirected on this path, so parse errors go to the
						// original console, not to the log.
						foreach (Error e in es)
						{
							Console.WriteLine(e);
						}
						// A help or version request counts as success (0); any other parse error
						// gives 1.
						exitCode = es.IsHelp() || es.IsVersion() ? 0 : 1;
					});

				return exitCode;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				// The HResult of the outermost exception becomes the exit code; the wrappers
				// thrown below are plain Exceptions, so the inner cause's code shows only in the
				// logged text.
				return ex.HResult;
			}
		}

		/// <summary>
		/// Returns the full path of the downloaded msi in the current working directory. The outer
		/// loop restarts the whole download when the user picks Retry in the error dialog; the
		/// inner loop retries a single transfer. Throws, after deleting the file, when the download
		/// fails and no retry is chosen.
		/// </summary>
		public static string DownloadFiles(Options options, string UpdateChannel, string product)
		{
			string FOTAServerURL;
			string FileName = "", DownloadedFileName = null;
			while (true)
			{
				try
				{
					Console.WriteLine("Retrieving " + product + " package...");
					string currentFolder = Directory.GetCurrentDirectory() + "\\";
					// A missing channel means "Stable", which matches no case below and leaves the
					// host prefix unchanged.
					string updateChannel = UpdateChannel ?? Constants.DefaultChannel;

					FOTAServerURL = "https://fota";
					string Version = "";

					#region URL
					// The channel picks the host by suffix: "dev" and "testing" in any case append
					// "dev" and "qa" to the prefix, and any other channel keeps it as is.
					switch (updateChannel.ToLower())
					{
						case "dev":
							FOTAServerURL += "dev";
							break;
						case "testing":
							FOTAServerURL += "qa";
							break;
						default:
							break;
					}
					// The product picks the file name and path layout. For product "SensorView"
					// and channel "Dev" the file is SensorView.Installer-dev.msi and the path is
					// /v1/updates/SensorView/Dev/svsetup/app_package/latest/SensorView.Installer-dev.msi;
					// the file name is lower-cased, but the path keeps the caller's casing.
					switch (product.ToLower())
					{
						case "sensorview":
							FileName = "SensorView.Installer-" + updateChannel.ToLower() + ".msi";
							FOTAServerURL = FOTAServerURL + ".raldelix.io/v1/updates/" + product + "/" + updateChannel + "/svsetup/app_package/latest/" + FileName;
							break;
						case "transporter":
							FileName = "Transporter.msi";
							FOTAServerURL = FOTAServerURL + ".raldelix.io/v1/updates/odin/" + updateChannel + "/" + product + "/app_package/latest/" + FileName;
							break;
						default:
							break;
					}
					#endregion URL

					string serverUrl = Environment.GetEnvironmentVariable("FOTA_SERVER_URL");
					if (!string.IsNullOrEmpty(serverUrl))
					{
						FOTAServerURL = serverUrl.TrimEnd('/') + new Uri(FOTAServerURL).PathAndQuery;
					}

					DownloadedFileName = currentFolder + FileName;
					// Sets TLS 1.2 for the whole process before any request of this pass is
					// created.
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

					// A file left from an earlier run or an earlier dialog retry is removed, so
					// the range resume below starts at byte 0 and resumes only across attempts
					// within this pass.
					if (File.Exists(DownloadedFileName))
					{
						File.Delete(DownloadedFileName);
					}

					var proc = Process.GetProcessesByName("RetrievePackages");

					// The array includes this process, so the others are killed only when three or
					// more processes of this name run; with exactly two, none is touched.
					if (proc.Length > 2)
					{
						foreach (var p in proc)
						{
							if (p.Id != Process.GetCurrentProcess().Id)
							{
								p.Kill();
							}
						}
					}
					Console.WriteLine("Downloading " + Version + " version of " + product + " from " + updateChannel + " channel.");

					Console.WriteLine("Writing bytes...");
					// Declared outside the try so the catch can compare the file's length before
					// and after a failed attempt.
					long existLen = 0;

					// Three attempts that add no bytes end the transfer; an attempt that grew the
					// file starts again without using one up (see the catch).
					var retryCounter = 3;
					while (retryCounter > 0)
					{
						HttpWebResponse oWebResponse = null;
						Stream oStream = null;
						FileStream oFileStream = null;
						try
						{
							// Create the initial request. 
							HttpWebRequest oWebRequest = (HttpWebRequest)WebRequest.Create(FOTAServerURL);
							oWebRequest.ReadWriteTimeout = READWRITETIMEOUT;
							if (ProxyConfig.UseProxy)
							{
								oWebRequest.Proxy = ProxyConfig.Proxy;
							}

							// Check for local file. 
							FileInfo oFileInfo = new FileInfo(DownloadedFileName);
							// The first attempt sees 0 because the file was deleted above; later
							// attempts see the bytes already written.
							existLen = oFileInfo.Exists ? oFileInfo.Length : 0;

							// Resume from where we left off. 
							oWebRequest.AddRange(existLen);

							// Open the existing file for writing. 
							oFileStream = File.Open(oFileInfo.FullName, FileMode.Append);

							// Execute the request and get the stream. 
							oWebResponse = (HttpWebResponse)oWebRequest.GetResponse();
							oStream = oWebResponse.GetResponseStream();

							// Transfer the data. 

							byte[] oBuffer = new byte[4096];
							// Copies in 4096-byte chunks, appending to the file, until Read
							// returns 0 at end of stream.
							int iBytesSize = oStream.Read(oBuffer, 0, oBuffer.Length);

							while (iBytesSize > 0)
							{
								oFileStream.Write(oBuffer, 0, iBytesSize);
								iBytesSize = oStream.Read(oBuffer, 0, oBuffer.Length);
							}

							// Close the output file. 
							oFileStream.Close();
							// Streams and response are closed here on success, and in the catch
							// for whichever were opened, so the file is not left locked for the
							// next attempt or for msiexec.
							oFileStream.Dispose();

							// Close the data stream. 
							oStream.Close();
							oStream.Dispose();

							// Close the web response. 
							oWebResponse.Close();
							oWebResponse.Dispose();


							Console.WriteLine("File downloaded to " + DownloadedFileName);
						}
						catch (Exception ex)
						{
							// Null checks are needed because the failure can occur before any of
							// these was assigned.
							if (oFileStream != null)
							{
								oFileStream.Close();
								oFileStream.Dispose();
							}

							if (oStream != null)
							{
								oStream.Close();
								oStream.Dispose();
							}

							if (oWebResponse != null)
							{
								oWebResponse.Close();
								oWebResponse.Dispose();
							}

							if (File.Exists(DownloadedFileName))
							{
								// Progress check: if this attempt wrote bytes, retry at once
								// without decrementing. Example: existLen 0 and a file now 10000
								// bytes long loops back, and the next request asks for bytes from
								// 10000 on.
								if (existLen != new FileInfo(DownloadedFileName).Length)
								{
									continue;
								}
								// No bytes were added, so the partial file is logged and one retry
								// is spent.
								Console.WriteLine(product + " msi partially downloaded to \"" + DownloadedFileName + "\"");
							}
							else
							{
								Console.WriteLine("File \"" + DownloadedFileName + "\" doesn't exist.");
								// The file is missing only when the failure came before File.Open
								// created it, such as a bad URL; the cause is then replaced by a
								// FileNotFoundException.
								ex = new FileNotFoundException();
							}


							retryCounter--;
							if (retryCounter > 0)
							{
								continue;
							}
							else
							{
								// After the third attempt without progress, the failure goes to
								// the outer catch.
								throw new Exception(product + " failed to download.", ex);
							}
						}
						// Reached only after a successful transfer.
						break;
					}
				}
				catch (Exception ex)
				{
					// Quiet mode never shows a dialog and fails at once; otherwise Retry restarts
					// the outer loop, which deletes the partial file and resets the retry count.
					if (!options.QuietMode)
					{
						Console.WriteLine("Download from FOTA failed.");
						var msgboxText = "SensorView was unable to download necessary files from its FOTA server over port 443. Please check your network proxy server configuration or network connection. Do you want to retry?" +
													"\n\n" + ex + "\nError Code: 0x" + ex.HResult.ToString("X");
						if (MessageBox.Show(msgboxText, "FOTA Server Download Failed", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
						{
							continue;
						}
					}

					// On Cancel or in quiet mode, any partial file is removed before rethrowing.
					File.Delete(DownloadedFileName);
					throw new Exception(product + " failed to download.", ex);
				}
				break;
			}
			return DownloadedFileName;
		}

		/// <summary>
		/// The download happens before the try, so a download failure leaves this method with its
		/// own message and no msiexec run.
		/// </summary>
		public static void InstallProduct(Options options, string UpdateChannel, string product)
		{
			Process proc = new Process();
			var DownloadedFileName = DownloadFiles(options, UpdateChannel, product);
			try
			{
				var args = "";
				// --action replaces the msiexec switch verbatim; without it the package is
				// installed with /i.
				string action = "/i";
				if (options.Action != null)
				{
					action = options.Action;
				}

				if (product.ToLower() == "sensorview")
				{
					// Public properties for the SensorView package. Embedded quotes are doubled
					// for msiexec's quoted values: a site name of My "Site" becomes SITENAME="My
					// ""Site""". Feature flags are appended independently, so passing both the
					// install and uninstall flag sends both values. ARPSYSTEMCOMPONENT=1 hides the
					// entry from Add/Remove Programs, and /L*v writes a verbose log next to the
					// program's log.
					args =
					  "SITENAME=\"" + (options?.SiteName ?? Constants.DefaultSiteName).Replace("\"", "\"\"") + "\" " +
					  "IPADDRESS=\"" + (options?.IpAddress ?? Constants.DefaultIPAddress).Replace("\"", "\"\"") + "\" " +
					  "ASSIGNEDPORT=\"" + (options?.AssignedPort ?? Constants.DefaultAssignedPort).Replace("\"", "\"\"") + "\" " +
					  "COMPANYFOLDER=\"" + (options?.DestinationLocation ?? Constants.DefaultCompanyFolder).Replace("\"", "\"\"") + "\" " +
					  (options.InstallComKit ? "ENABLE_FEATURE_COMMISSIONING=1 " : "") +
					  (options.UninstallComKit ? "ENABLE_FEATURE_COMMISSIONING=0 " : "") +
					  (options.InstallPlugins ? "ENABLE_FEATURE_PLUGINS=1 " : "") +
					  (options.UninstallPlugins ? "ENABLE_FEATURE_PLUGINS=0 " : "") +
					  "ARPSYSTEMCOMPONENT=1 " +
					  "/L*v \"" + MsiexecLogPath(options, "SensorViewInstallation") + "\" ";
				}
				else if (product.ToLower() == "transporter")
				{
					// Transporter goes into a Transporter subfolder of the destination, by default
					// inside the company folder under 32-bit Program Files.
					args = "INSTALLFOLDER=\"" + (options?.DestinationLocation ?? Constants.DefaultCompanyFolder).Replace("\"", "\"\"") + "\\Transporter\" " +
						"/L*v \"" + MsiexecLogPath(options, "TransporterInstallation") + "\" ";
				}
				// Added for every product: 1 in quiet mode, 0 otherwise.
				args += "SSLCERT=" + (options.QuietMode ? "1" : "0") + " ";

				Console.WriteLine("Installing " + product + "...");

				proc.StartInfo.FileName = "msiexec";
				// The command reads like: /i "<current dir>\Transporter.msi" /quiet
				// INSTALLFOLDER="...\Transporter" /L*v "..." SSLCERT=0
				proc.StartInfo.Arguments = action + " \"" + DownloadedFileName + "\" /quiet " + args;
				Console.WriteLine("Msiexec launched with args: " + proc.StartInfo.Arguments);
				proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				proc.Start();
				// Blocks until msiexec finishes; any exit code other than 0 is treated as failure
				// and thrown below.
				proc.WaitForExit();

				if (proc.ExitCode != 0)
				{
					Console.WriteLine("Failed: Installing {0} product using msiexec returned exit code {1}", product, proc.ExitCode);
					throw new Exception(string.Format("Failed: Installing {0} product using msiexec returned exit code {1}", product, proc.ExitCode));
				}

				Console.WriteLine("Success: Installing {0} product using msiexec returned exit code {1}", product, proc.ExitCode);

				proc.Close();
			}
			catch (Exception ex)
			{
				proc.Close();
				// A failed install deletes the downloaded package; after success it stays in the
				// current directory.
				File.Delete(DownloadedFileName);
				throw new Exception(product + " failed to install.", ex);
			}
		}

		/// <summary>
		/// msiexec's log for a step: the program's log path with "RetrievePackages" replaced by the
		/// step's name, or, when the path lacks it, "<name>.log" beside the program's log.
		/// </summary>
		private static string MsiexecLogPath(Options options, string name)
		{
			// Example: log path C:\logs\RetrievePackages.log with name "SensorViewInstallation"
			// gives C:\logs\SensorViewInstallation.log. Replace changes every occurrence,
			// including one in a directory name. A bare file name without the substring has an
			// empty directory, so the msiexec log lands in the current directory.
			return options.LogPath.Contains("RetrievePackages") ? options.LogPath.Replace("RetrievePackages", name) : Path.Combine(Path.GetDirectoryName(options.LogPath), name + ".log");
		}

		/// <summary>
		/// Command line options of RetrievePackage program
		/// </summary>
		public class Options
		{
			/// <summary>
			/// Passed as msiexec's first switch, before the quoted package path.
			/// </summary>
			[Option("action", Required = false, HelpText = "Install, Uninstall, Repair, etc.")]
			public string Action { get; set; }

			[Option("install", Required = false, HelpText = "Install latest version of product.")]
			public bool Install { get; set; }

			[Option("uninstall", Required = false, HelpText = "Uninstall installed version")]
			public bool Uninstall { get; set; }

			[Option("proxy-host", Required = false, HelpText = "Host address for proxy server.")]
			public string Hostname { get; set; }

			[Option("proxy-port", Required = false, HelpText = "Port used for proxy server.")]
			public string ProxyPort { get; set; }

			[Option("proxy-username", Required = false, HelpText = "Username for authenticating address for proxy server.")]
			public string Username { get; set; }

			[Option("proxy-password", Required = false, HelpText = "Password for authetnication proxy server.")]
			public string Password { get; set; }

			/// <summary>
			/// Matched case-insensitively to choose the host, but inserted into the URL path as
			/// typed.
			/// </summary>
			[Option("sensorview-update-channel", Required = false, HelpText = "Update channel for SensorView (e.g. Stable, Testing, Dev, etc)")]
			public string SensorViewUpdateChannel { get; set; }

			[Option("transporter-update-channel", Required = false, HelpText = "Update channel for Transporter (e.g. Stable, Testing, Dev, etc)")]
			public string TransporterUpdateChannel { get; set; }

			[Option("sitename", Required = false, HelpText = "Name of the target IIS website.")]
			public string SiteName { get; set; }

			[Option("install-transporter", Required = false, HelpText = "Performs installation of Transporter.")]
			public bool InstallTransporter { get; set; }

			[Option("uninstall-transporter", Required = false, HelpText = "Performs uninstallation of Transporter.")]
			public bool UninstallTransporter { get; set; }

			[Option("assigned-port", Required = false, HelpText = "Assigned port for the target IIS website.")]
			public string AssignedPort { get; set; }

			[Option("ip-address", Required = false, HelpText = "IP address for the target IIS website.")]
			public string IpAddress { get; set; }

			[Option("install-com-kit", Required = false, HelpText = "Performs installation of ComKit.")]
			public bool InstallComKit { get; set; }

			[Option("uninstall-com-kit", Required = false, HelpText = "Performs uninstallation of ComKit.")]
			public bool UninstallComKit { get; set; }

			[Option("install-plugins", Required = false, HelpText = "Performs installation of plugins.")]
			public bool InstallPlugins { get; set; }

			[Option("uninstall-plugins", Required = false, HelpText = "Performs uninstallation of plugins.")]
			public bool UninstallPlugins { get; set; }

			/// <summary>
			/// Either a directory, which gets RetrievePackages.log added, or a full log file path.
			/// </summary>
			[Option("log-location", Required = false, HelpText = "Indicate the directory for installer log files.")]
			public string LogPath { get; set; }

			[Option("destination-location", Required = false, HelpText = "Indicate the directory for installing the product.")]
			public string DestinationLocation { get; set; }

			/// <summary>
			/// Suppresses the retry dialog on download failure and sets SSLCERT=1.
			/// </summary>
			[Option("quiet-mode", Required = false, HelpText = "Indicate if running in quiet mode or not.")]
			public bool QuietMode { get; set; }
		}
	}
}
