// Stand-in for SharePoint's Microsoft.SharePoint.Administration: farm, web applications, web
// service, features, job definitions and databases, read from the farm file. Every object wraps
// its element of the farm file, so what one object changes the others see.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    public class SPFarm
    {
        public static SPFarm Local
        {
            get { return new SPFarm(); }
        }

        public Guid Id
        {
            get { return FarmFile.Id(FarmFile.Root); }
        }
    }

    /// <summary>A list of wrapped farm-file elements.</summary>
    public class SPElementCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items;

        internal SPElementCollection(IEnumerable<T> items)
        {
            Items = items.ToList();
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPWebApplication
    {
        internal readonly XElement Element;

        internal SPWebApplication(XElement element)
        {
            Element = element;
        }

        public Guid Id
        {
            get { return FarmFile.Id(Element); }
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public SPWebService WebService
        {
            get { return SPWebService.ContentService; }
        }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(Element.Elements("Site").Select(e => new SPSite(e))); }
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(Element); }
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return new Uri(FarmFile.Attr(Element, "Url"));
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        private SPAdministrationWebApplication(XElement element)
            : base(element)
        {
        }

        public static SPAdministrationWebApplication Local
        {
            get { return new SPAdministrationWebApplication(FarmFile.Root.Element("CentralAdministration")); }
        }
    }

    public class SPWebApplicationCollection : SPElementCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> items)
            : base(items)
        {
        }
    }

    public class SPWebService
    {
        public static SPWebService ContentService
        {
            get { return new SPWebService(); }
        }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(FarmFile.Root.Elements("WebApplication").Select(e => new SPWebApplication(e))); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(FarmFile.Root); }
        }

        public SPDatabaseServiceInstance DefaultDatabaseInstance
        {
            get { return new SPDatabaseServiceInstance(FarmFile.Root.Element("DatabaseServer")); }
        }

        public void Update()
        {
        }
    }

    public class SPDatabaseServiceInstance
    {
        internal readonly XElement Element;

        internal SPDatabaseServiceInstance(XElement element)
        {
            Element = element;
        }

        public IEnumerable<SPDatabase> Databases
        {
            get { return Element.Elements("Database").Select(e => new SPDatabase(FarmFile.Attr(e, "Name"), this)).ToList(); }
        }
    }

    public class SPDatabase
    {
        private readonly SPDatabaseServiceInstance instance;

        public SPDatabase(string name, SPDatabaseServiceInstance instance)
        {
            Name = name;
            this.instance = instance;
        }

        public string Name { get; private set; }

        public string DatabaseConnectionString
        {
            get
            {
                // Connect Timeout is 30, not SharePoint's 15: Mono's SqlClient never connects when
                // a tool raises 15 to 214748364 seconds, so the value stays one that no tool raises.
                XElement server = instance.Element;
                return string.Format("Data Source={0};Initial Catalog={1};Integrated Security=False;User ID={2};Password={3};Enlist=False;Pooling=True;Connect Timeout=30",
                    FarmFile.Attr(server, "DataSource"), Name, FarmFile.Attr(server, "UserId"), FarmFile.Attr(server, "Password"));
            }
        }
    }

    public class SPFeature
    {
        internal readonly XElement Element;

        internal SPFeature(XElement element)
        {
            Element = element;
        }

        public Guid DefinitionId
        {
            get { return FarmFile.Id(Element); }
        }
    }

    /// <summary>
    /// The features activated on a scope. Adding one activates its definition (a FeatureDefinition
    /// element of the farm file): the job definitions it declares are installed on the web
    /// application it names.
    /// </summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly XElement scope;

        internal SPFeatureCollection(XElement scope)
        {
            this.scope = scope;
        }

        public SPFeature this[Guid id]
        {
            get { return this.FirstOrDefault(f => f.DefinitionId == id); }
        }

        public SPFeature Add(Guid id)
        {
            XElement definition = FarmFile.ById("FeatureDefinition", id);
            if (definition == null)
            {
                throw new InvalidOperationException("Feature definition " + id + " is not installed in the farm.");
            }
            var feature = new XElement("Feature", new XAttribute("Id", id));
            scope.Add(feature);
            foreach (XElement job in definition.Elements("JobDefinition"))
            {
                XElement application = FarmFile.Attr(job, "WebApplication") == "CentralAdministration"
                    ? FarmFile.Root.Element("CentralAdministration")
                    : FarmFile.ById("WebApplication", new Guid(FarmFile.Attr(job, "WebApplication")));
                application.Elements("JobDefinition").Where(j => FarmFile.Attr(j, "Name") == FarmFile.Attr(job, "Name")).Remove();
                application.Add(new XElement("JobDefinition", job.Attributes().Where(a => a.Name != "WebApplication")));
            }
            return new SPFeature(feature);
        }

        public void Remove(Guid id)
        {
            scope.Elements("Feature").Where(e => FarmFile.Id(e) == id).Remove();
        }

        public IEnumerator<SPFeature> GetEnumerator()
        {
            return scope.Elements("Feature").Select(e => new SPFeature(e)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPJobDefinition
    {
        internal readonly XElement Element;

        internal SPJobDefinition(XElement element)
        {
            Element = element;
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public bool IsDisabled { get; set; }

        public void Update()
        {
            Element.SetAttributeValue("IsDisabled", IsDisabled ? "true" : "false");
        }
    }

    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly XElement application;

        internal SPJobDefinitionCollection(XElement application)
        {
            this.application = application;
        }

        public IEnumerator<SPJobDefinition> GetEnumerator()
        {
            return application.Elements("JobDefinition")
                .Select(e => new SPJobDefinition(e) { IsDisabled = FarmFile.Attr(e, "IsDisabled") == "true" })
                .ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
