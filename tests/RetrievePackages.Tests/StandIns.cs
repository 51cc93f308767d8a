using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

// RetrievePackages ends other copies of itself once three run at once, so runs go one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RetrievePackages.Tests
{
    /// <summary>
    /// One run's stand-ins, in a folder of its own: a FOTA folder that python3's http.server serves
    /// on 127.0.0.1, stubs/msiexec on PATH, a products file, and a working folder for the program.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
#if DEBUG
        private const string Configuration = "Debug";
#else
        private const string Configuration = "Release";
#endif
        public const string SensorViewStable = "/v1/updates/SensorView/Stable/svsetup/app_package/latest/SensorView.Installer-stable.msi";
        public const string TransporterStable = "/v1/updates/odin/Stable/Transporter/app_package/latest/Transporter.msi";
        public const string SensorViewProductCode = "{6A0F4C3E-2B1D-4E8A-9C7B-5D3E1F2A4B6C}";
        public const string TransporterProductCode = "{0E7D9B2A-4C6F-4A1E-8B3D-2F5C7A9E1D40}";

        public static readonly string Root = FindRoot();
        private static readonly string Exe = Path.Combine(Root, "001_RetrievePackages/src/bin", Configuration, "net48/RetrievePackages.exe");
        private static readonly string Host = Path.Combine(Root, "tests/ExitCodeHost/bin", Configuration, "net48/ExitCodeHost.exe");

        private readonly string dir = Directory.CreateTempSubdirectory("retrievepackages-").FullName;
        private Process server;

        public StandIns()
        {
            Directory.CreateDirectory(Work);
            // Until Serve starts the FOTA stand-in, downloads find nothing served.
            FotaServerUrl = "http://127.0.0.1:1";
            LogLocation = LogPath;
        }

        public string Work => Path.Combine(dir, "work");
        public string Products => Path.Combine(dir, "products");
        public string LogPath => Path.Combine(Work, "RetrievePackages.log");
        public string FotaServerUrl { get; set; }
        /// <summary>What --log-location is given; null leaves the option out.</summary>
        public string LogLocation { get; set; }

        public string Log => File.ReadAllText(LogPath);

        public string InstalledProducts => File.Exists(Products) ? File.ReadAllText(Products) : "";

        /// <summary>Puts a stand-in MSI (or any text) at a FOTA path and serves the FOTA folder.</summary>
        public void Serve(string urlPath, string content)
        {
            string file = Path.Combine(dir, "fota", urlPath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            if (server != null)
            {
                return;
            }
            var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { "-u", "-m", "http.server", "0", "--bind", "127.0.0.1", "--directory", Path.Combine(dir, "fota") })
            {
                start.ArgumentList.Add(arg);
            }
            server = Process.Start(start);
            server.ErrorDataReceived += (s, e) => { };
            server.BeginErrorReadLine();
            string banner = server.StandardOutput.ReadLine();
            FotaServerUrl = "http://127.0.0.1:" + Regex.Match(banner, @"port (\d+)").Groups[1].Value;
        }

        public static string StandInMsi(string name) => File.ReadAllText(Path.Combine(Root, "stubs/fota", name));

        /// <summary>Runs RetrievePackages.exe under mono, as its users do, and returns its exit code.</summary>
        public int Run(params string[] args) => Start(new[] { Exe }, args, out _);

        /// <summary>
        /// Runs it through ExitCodeHost, which reports the whole value that Main returns: the exit
        /// status of a Linux process keeps only its low byte.
        /// </summary>
        public int RunForResult(params string[] args)
        {
            Start(new[] { Host, Exe }, args, out string output);
            return int.Parse(output);
        }

        private int Start(string[] programs, string[] args, out string output)
        {
            var start = new ProcessStartInfo("mono") { WorkingDirectory = Work, RedirectStandardOutput = true };
            foreach (string arg in programs.Concat(LogLocation == null ? new string[0] : new[] { "--log-location", LogLocation }).Concat(args))
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["FOTA_SERVER_URL"] = FotaServerUrl;
            start.Environment["MSI_PRODUCTS"] = Products;
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                    throw new TimeoutException("RetrievePackages did not finish: " + string.Join(" ", args));
                }
                return process.ExitCode;
            }
        }

        private static string FindRoot()
        {
            string path = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(path, "stubs", "msiexec")))
            {
                path = Path.GetDirectoryName(path);
            }
            return path;
        }

        public void Dispose()
        {
            if (server != null)
            {
                server.Kill();
                server.Dispose();
            }
            Directory.Delete(dir, true);
        }
    }
}
