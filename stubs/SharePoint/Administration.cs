// Stand-in for SharePoint's Microsoft.SharePoint.Administration: farm, web applications, web
// service and databases, read from the farm file.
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
        private static SPFarm local;

        public static SPFarm Local
        {
            get { return local ?? (local = new SPFarm()); }
        }

        public Guid Id
        {
            get { return FarmFile.Id(FarmFile.Root); }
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

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return new Uri(FarmFile.Attr(Element, "Url"));
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        private static SPAdministrationWebApplication local;

        private SPAdministrationWebApplication(XElement element)
            : base(element)
        {
        }

        public static SPAdministrationWebApplication Local
        {
            get { return local ?? (local = new SPAdministrationWebApplication(FarmFile.Root.Element("CentralAdministration"))); }
        }
    }

    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        private readonly List<SPWebApplication> items;

        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator<SPWebApplication> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPWebService
    {
        private static SPWebService contentService;
        private SPWebApplicationCollection webApplications;

        public static SPWebService ContentService
        {
            get { return contentService ?? (contentService = new SPWebService()); }
        }

        public SPWebApplicationCollection WebApplications
        {
            get
            {
                return webApplications ?? (webApplications = new SPWebApplicationCollection(
                    FarmFile.Root.Elements("WebApplication").Select(e => new SPWebApplication(e))));
            }
        }

        public SPDatabaseServiceInstance DefaultDatabaseInstance
        {
            get { return SPDatabaseServiceInstance.Default; }
        }
    }

    public class SPDatabaseServiceInstance
    {
        private static SPDatabaseServiceInstance instance;
        internal readonly XElement Element;

        private SPDatabaseServiceInstance(XElement element)
        {
            Element = element;
        }

        internal static SPDatabaseServiceInstance Default
        {
            get { return instance ?? (instance = new SPDatabaseServiceInstance(FarmFile.Root.Element("DatabaseServer"))); }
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
}
