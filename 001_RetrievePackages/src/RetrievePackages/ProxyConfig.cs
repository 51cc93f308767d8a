using System;
using System.Net;

namespace RetrievePackages
{
	public class ProxyConfig
	{
		public static string Hostname { get; set; }
		public static string Port { get; set; }
		public static string Username { get; set; }
		public static string Password { get; set; }
		public static IWebProxy Proxy
		{
			get
			{
				var host = Hostname;
				var port = Port;
				var username = Username;
				var password = Password;

				var ep = new Uri(string.Format(System.Convert.ToString(string.IsNullOrEmpty(port) ? "http://{0}" : "http://{0}:{1}"), host, port));


				NetworkCredential cc = null;
				if (!String.IsNullOrEmpty(username))
				{
					cc = new NetworkCredential(username, password);
				}

				return new WebProxy(ep, false, null, cc);
			}
		}
		public static bool UseProxy => !string.IsNullOrEmpty(Hostname);
	}
}
