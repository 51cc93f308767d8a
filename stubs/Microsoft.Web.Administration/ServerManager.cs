// Stand-in for IIS's Microsoft.Web.Administration (IIS is a host program and no registry here serves
// the library): the sites, bindings and application pools that WizardBA reads, from an
// applicationHost.config file.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Reads the file once and saves nothing: unlike IIS's ServerManager, this stub has no
    /// CommitChanges and is not IDisposable.
    /// </summary>
    public class ServerManager
    {
        public ServerManager(string applicationHostConfigurationPath)
        {
            XElement sites = XDocument.Load(applicationHostConfigurationPath).Root.Element("system.applicationHost").Element("sites");
            Sites = new SiteCollection();
            Sites.AddRange(sites.Elements("site").Select(site => new Site(site, sites)));
        }

        public SiteCollection Sites { get; }
    }

    public class SiteCollection : List<Site>
    {
    }

    public class Site
    {
        internal Site(XElement site, XElement sites)
        {
            Name = (string)site.Attribute("name");
            Bindings = site.Elements("bindings").Elements("binding").Select(binding => new Binding(binding)).ToList();
            string defaultPool = (string)site.Element("applicationDefaults")?.Attribute("applicationPool")
                ?? (string)sites.Element("applicationDefaults")?.Attribute("applicationPool");
            Applications = site.Elements("application")
                .Select(application => new Application((string)application.Attribute("applicationPool") ?? defaultPool)).ToList();
        }

        public string Name { get; }
        public List<Binding> Bindings { get; }
        public List<Application> Applications { get; }
    }

    /// <summary>Reads bindingInformation "ip:port:host"; only http and https bindings have an end point.</summary>
    public class Binding
    {
        internal Binding(XElement binding)
        {
            string protocol = (string)binding.Attribute("protocol");
            string information = (string)binding.Attribute("bindingInformation") ?? "";
            int hostColon = information.LastIndexOf(':');
            int portColon = hostColon > 0 ? information.LastIndexOf(':', hostColon - 1) : -1;
            if (portColon < 0 || (protocol != "http" && protocol != "https"))
            {
                return;
            }
            Host = information.Substring(hostColon + 1);
            string ip = information.Substring(0, portColon).Trim('[', ']');
            EndPoint = new IPEndPoint(ip == "*" || ip == "" ? IPAddress.Any : IPAddress.Parse(ip),
                int.Parse(information.Substring(portColon + 1, hostColon - portColon - 1)));
        }

        public string Host { get; }
        public IPEndPoint EndPoint { get; }
    }

    public class Application
    {
        internal Application(string applicationPoolName)
        {
            ApplicationPoolName = applicationPoolName;
        }

        public string ApplicationPoolName { get; }
    }
}
