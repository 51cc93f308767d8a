/*
 * Process-wide proxy settings that Main fills from the command line. Downloads use Proxy only when
 * UseProxy sees a non-empty Hostname, and each read of Proxy builds a new WebProxy.
 */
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
				var proxyUri = new Uri(string.Format(string.IsNullOrEmpty(Port) ? "http://{0}" : "http://{0}:{1}", Hostname, Port));


				NetworkCredential credentials = null;
				if (!String.IsNullOrEmpty(Username))
				{
					credentials = new NetworkCredential(Username, Password);
				}

				// false keeps local addresses going through the proxy, and credentials stay null
				// when no username was given.
				return new WebProxy(proxyUri, false, null, credentials);
			}
		}
		public static bool UseProxy => !string.IsNullOrEmpty(Hostname);
	}
}
