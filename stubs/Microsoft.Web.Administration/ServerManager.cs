// Stand-in for IIS and its management API Microsoft.Web.Administration, which no registry serves.
// Only the members the project calls. The state lives in applicationHost.config in the program's
// folder, in IIS's layout (configuration/system.applicationHost/applicationPools|sites), made when
// absent. Changes stay in memory until CommitChanges(); Site.Start()/Stop() take effect at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// This stub writes the enum values into the XML by their names, for example
    /// startMode="AlwaysRunning".
    /// </summary>
    public enum StartMode
    {
        OnDemand, AlwaysRunning
    }

    public enum ManagedPipelineMode
    {
        Integrated, Classic
    }

    public sealed class ServerManager : IDisposable
    {
        internal static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config");
        private readonly XDocument _Document;

        public ServerManager()
        {
            _Document = File.Exists(ConfigPath)
                ? XDocument.Load(ConfigPath)
                : new XDocument(new XElement("configuration", new XElement("system.applicationHost", new XElement("applicationPools"), new XElement("sites"))));
            XElement host = _Document.Root.Element("system.applicationHost");
            ApplicationPools = new ApplicationPoolCollection(host.Element("applicationPools"));
            Sites = new SiteCollection(host.Element("sites"));
        }

        public ApplicationPoolCollection ApplicationPools { get; }

        public SiteCollection Sites { get; }

        public void CommitChanges()
        {
            _Document.Save(ConfigPath);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Gemeinsame Sicht auf die Kindelemente eines Konfigurationselements.
    /// </summary>
    public abstract class ElementCollection<T> : IEnumerable<T>
    {
        protected readonly XElement Parent;
        private readonly string _ElementName;
        private readonly Func<XElement, T> _Create;

        internal ElementCollection(XElement xParent, string xElementName, Func<XElement, T> xCreate)
        {
            Parent = xParent;
            _ElementName = xElementName;
            _Create = xCreate;
        }

        public T this[int xIndex] => this.ElementAt(xIndex);

        protected T Add(XElement xElement)
        {
            Parent.Add(xElement);
            return _Create(xElement);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Parent.Elements(_ElementName).Select(_Create).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class SiteCollection : ElementCollection<Site>
    {
        internal SiteCollection(XElement xSites) : base(xSites, "site", xE => new Site(xE))
        {
        }

        public Site Add(string xName, string xPhysicalPath, int xPort)
        {
            int id = Parent.Elements("site").Select(xS => (int)xS.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
            Site site = Add(new XElement("site", new XAttribute("name", xName), new XAttribute("id", id), new XAttribute("serverAutoStart", "true"),
                                new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", $"*:{xPort}:")))));
            site.Applications.Add("/", xPhysicalPath);
            return site;
        }
    }

    public sealed class Site
    {
        private readonly XElement _Element;

        internal Site(XElement xElement)
        {
            _Element = xElement;
            Applications = new ApplicationCollection(xElement);
        }

        public string Name => (string)_Element.Attribute("name");

        public ApplicationCollection Applications { get; }

        /// <summary>
        /// In this stub, Start and Stop only set serverAutoStart, both in memory and straight into
        /// applicationHost.config. In Microsoft.Web.Administration they start or stop the running
        /// site in IIS.
        /// </summary>
        public void Start()
        {
            SetServerAutoStart(true);
        }

        public void Stop()
        {
            SetServerAutoStart(false);
        }

        /// <summary>
        /// Wirkt sofort: der Zustand wird im Speicher und direkt in der Datei gesetzt, ohne
        /// andere, noch nicht gespeicherte Änderungen zu übernehmen.
        /// </summary>
        private void SetServerAutoStart(bool xStarted)
        {
            _Element.SetAttributeValue("serverAutoStart", xStarted ? "true" : "false");
            XDocument saved = XDocument.Load(ServerManager.ConfigPath);
            saved.Descendants("site").First(xS => (string)xS.Attribute("name") == Name).SetAttributeValue("serverAutoStart", xStarted ? "true" : "false");
            saved.Save(ServerManager.ConfigPath);
        }
    }

    public sealed class ApplicationCollection : ElementCollection<Application>
    {
        internal ApplicationCollection(XElement xSite) : base(xSite, "application", xE => new Application(xE))
        {
        }

        public Application Add(string xPath, string xPhysicalPath)
        {
            return Add(new XElement("application", new XAttribute("path", xPath),
                           new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", xPhysicalPath))));
        }
    }

    public sealed class Application
    {
        private readonly XElement _Element;

        internal Application(XElement xElement)
        {
            _Element = xElement;
            VirtualDirectories = new VirtualDirectoryCollection(xElement);
        }

        public string Path => (string)_Element.Attribute("path");

        public string ApplicationPoolName
        {
            get => (string)_Element.Attribute("applicationPool");
            set => _Element.SetAttributeValue("applicationPool", value);
        }

        public VirtualDirectoryCollection VirtualDirectories { get; }
    }

    public sealed class VirtualDirectoryCollection : ElementCollection<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement xApplication) : base(xApplication, "virtualDirectory", xE => new VirtualDirectory(xE))
        {
        }
    }

    public sealed class VirtualDirectory
    {
        private readonly XElement _Element;

        internal VirtualDirectory(XElement xElement)
        {
            _Element = xElement;
        }

        public string PhysicalPath
        {
            get => (string)_Element.Attribute("physicalPath");
            set => _Element.SetAttributeValue("physicalPath", value);
        }
    }

    public sealed class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement xPools) : base(xPools, "add", xE => new ApplicationPool(xE))
        {
        }

        public ApplicationPool this[string xName] => this.FirstOrDefault(xP => xP.Name == xName);

        public ApplicationPool Add(string xName)
        {
            return Add(new XElement("add", new XAttribute("name", xName), new XElement("processModel")));
        }
    }

    public sealed class ApplicationPool
    {
        private readonly XElement _Element;

        internal ApplicationPool(XElement xElement)
        {
            _Element = xElement;
            ProcessModel = new ApplicationPoolProcessModel(xElement.Element("processModel"));
        }

        public string Name => (string)_Element.Attribute("name");

        /// <summary>
        /// StartMode, ManagedPipelineMode and Enable32BitAppOnWin64 can only be set in this stub,
        /// whereas the library's ApplicationPool also lets them be read.
        /// </summary>
        public StartMode StartMode
        {
            set => _Element.SetAttributeValue("startMode", value);
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            set => _Element.SetAttributeValue("managedPipelineMode", value);
        }

        public bool Enable32BitAppOnWin64
        {
            set => _Element.SetAttributeValue("enable32BitAppOnWin64", value ? "true" : "false");
        }

        public ApplicationPoolProcessModel ProcessModel { get; }
    }

    public sealed class ApplicationPoolProcessModel
    {
        private readonly XElement _Element;

        internal ApplicationPoolProcessModel(XElement xElement)
        {
            _Element = xElement;
        }

        public TimeSpan IdleTimeout
        {
            set => _Element.SetAttributeValue("idleTimeout", value.ToString());
        }
    }
}
