// Stand-in for SharePoint's Microsoft.SharePoint.Administration: farm, web applications, web
// service, features, job definitions and databases, read from the farm file. Every object wraps
// its element of the farm file, so what one object changes the others see.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistedAttribute : Attribute
    {
    }

    /// <summary>An object the farm keeps by id; Update stores it, SPFarm.GetObject finds it.</summary>
    public class SPPersistedObject
    {
        private Hashtable properties;

        protected SPPersistedObject()
        {
        }

        protected SPPersistedObject(string name, SPPersistedObject parent)
            : this(name, parent, Guid.NewGuid())
        {
        }

        protected SPPersistedObject(string name, SPPersistedObject parent, Guid id)
        {
            this.Name = name;
            this.Parent = parent;
            this.StoredId = id;
        }

        private Guid StoredId;

        public string Name { get; set; }

        public SPPersistedObject Parent { get; private set; }

        public virtual Guid Id
        {
            get { return StoredId; }
        }

        public virtual Hashtable Properties
        {
            get { return properties ?? (properties = new Hashtable()); }
        }

        /// <summary>
        /// Update keeps the object itself in FarmFile.Objects for the life of the process.
        /// SharePoint instead serializes the fields marked with PersistedAttribute into the
        /// configuration database, and nothing here reads that attribute.
        /// </summary>
        public virtual void Update()
        {
            FarmFile.Objects[Id] = this;
        }

        public virtual void Delete()
        {
            FarmFile.Objects.Remove(Id);
        }
    }

    public enum SPServerRole { Invalid, WebFrontEnd, Application, SingleServer }

    public class SPServer
    {
        internal SPServer(string address, SPServerRole role)
        {
            Address = address;
            Role = role;
        }

        public string Address { get; private set; }

        public SPServerRole Role { get; private set; }
    }

    public partial class SPFarm : SPPersistedObject
    {
        public static SPFarm Local
        {
            get { return new SPFarm(); }
        }

        public override Guid Id
        {
            get { return FarmFile.Id(FarmFile.Root); }
        }

        /// <summary>The farm's property bag; kept for the life of the process.</summary>
        public override Hashtable Properties
        {
            get { return FarmFile.Properties; }
        }

        public Guid TraceSessionGuid
        {
            get { return Id; }
        }

        /// <summary>The farm's servers: Server elements of the farm file (Name, Role).</summary>
        public IEnumerable<SPServer> Servers
        {
            get
            {
                return FarmFile.Root.Elements("Server")
                    .Select(e => new SPServer(FarmFile.Attr(e, "Name"), (SPServerRole)Enum.Parse(typeof(SPServerRole), FarmFile.Attr(e, "Role"))))
                    .ToList();
            }
        }

        public SPPersistedObject GetObject(Guid id)
        {
            SPPersistedObject found;
            return FarmFile.Objects.TryGetValue(id, out found) ? found : null;
        }

        /// <summary>
        /// Both Update overloads do nothing here, so the farm never enters FarmFile.Objects and its
        /// properties stay in FarmFile.Properties. SharePoint writes the farm and its property bag
        /// to the configuration database.
        /// </summary>
        public override void Update()
        {
        }

        public void Update(bool ensure)
        {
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

    public class SPOutboundMailServiceInstance
    {
        internal SPOutboundMailServiceInstance(string address)
        {
            Server = new SPServer(address, SPServerRole.Application);
        }

        public SPServer Server { get; private set; }
    }

    public partial class SPWebApplication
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
            get { return new SPSiteCollection(Element.Elements("Site").Select(e => new SPSite(e)), this); }
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(this); }
        }

        /// <summary>The jobs of this application that are executing now.</summary>
        public IEnumerable<SPRunningJob> RunningJobs
        {
            get { return FarmFile.RunningJobs.Where(j => j.WebApplicationId == Id).ToList(); }
        }

        /// <summary>The outbound mail server (attribute OutboundMailServer), or null.</summary>
        public SPOutboundMailServiceInstance OutboundMailServiceInstance
        {
            get
            {
                string server = FarmFile.Attr(Element, "OutboundMailServer");
                return server.Length == 0 ? null : new SPOutboundMailServiceInstance(server);
            }
        }

        public string OutboundMailSenderAddress
        {
            get { return FarmFile.Attr(Element, "OutboundMailSender"); }
        }

        /// <summary>
        /// The zone is ignored and every zone gives the Url attribute, while SharePoint gives the
        /// URL mapped to the zone asked for.
        /// </summary>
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

        /// <summary>
        /// The farm argument is ignored.
        /// </summary>
        public static SPAdministrationWebApplication GetInstanceLocalToFarm(SPFarm farm)
        {
            return Local;
        }
    }

    public class SPWebApplicationCollection : SPElementCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> items)
            : base(items)
        {
        }
    }

    public partial class SPWebService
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

        /// <summary>
        /// Does nothing, unlike SharePoint, which persists the web service to the configuration
        /// database.
        /// </summary>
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

    /// <summary>An installed feature: a FeatureDefinition element (Id, Name, Status).</summary>
    public class SPFeatureDefinition
    {
        internal readonly XElement Element;

        internal SPFeatureDefinition(XElement element)
        {
            Element = element;
        }

        public SPObjectStatus Status
        {
            get { return Element == null ? SPObjectStatus.Offline : (SPObjectStatus)Enum.Parse(typeof(SPObjectStatus), FarmFile.Attr(Element, "Status").Length == 0 ? "Online" : FarmFile.Attr(Element, "Status")); }
        }
    }

    /// <summary>
    /// The features activated on a scope. Adding one activates its definition (a FeatureDefinition
    /// element of the farm file): the job definitions it declares are installed on the web
    /// application it names, and the receiver it names runs.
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

        /// <summary>
        /// SharePoint throws SPException here, both for a definition that is not installed and for
        /// a feature already active at the scope. This stub throws InvalidOperationException for
        /// the first and has no check for the second. It adds another Feature element with the same
        /// id and installs the definition's job definitions again, replacing any of the same name.
        /// </summary>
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
            var added = new SPFeature(feature);
            SPFeatureReceiver receiver = Receiver(definition);
            if (receiver != null)
            {
                receiver.FeatureActivated(new SPFeatureReceiverProperties(added));
            }
            return added;
        }

        /// <summary>Deactivates the feature: its receiver runs first, then it is gone.</summary>
        public void Remove(Guid id)
        {
            SPFeature feature = this[id];
            SPFeatureReceiver receiver = Receiver(FarmFile.ById("FeatureDefinition", id));
            if (feature != null && receiver != null)
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
            }
            scope.Elements("Feature").Where(e => FarmFile.Id(e) == id).Remove();
        }

        /// <summary>Runs the receiver's FeatureInstalled, or FeatureUninstalling, as installing the definition would.</summary>
        internal static void Install(Guid id, bool install)
        {
            XElement definition = FarmFile.ById("FeatureDefinition", id) ?? throw new InvalidOperationException("No feature definition " + id + " in the farm.");
            SPFeatureReceiver receiver = Receiver(definition);
            if (receiver != null && install)
            {
                receiver.FeatureInstalled(new SPFeatureReceiverProperties(new SPFeature(definition)));
            }
            else if (receiver != null)
            {
                receiver.FeatureUninstalling(new SPFeatureReceiverProperties(new SPFeature(definition)));
            }
        }

        /// <summary>The receiver the definition names (ReceiverAssembly, ReceiverClass), if any.</summary>
        private static SPFeatureReceiver Receiver(XElement definition)
        {
            string type = definition == null ? string.Empty : FarmFile.Attr(definition, "ReceiverClass");
            return type.Length == 0 ? null : (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(type + ", " + FarmFile.Attr(definition, "ReceiverAssembly"), true));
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

    public enum SPJobLockType { None, ContentDatabase, Job }

    public enum SPRunningJobStatus { Initialized, Online, Paused, Failed }

    public class SPRunningJob
    {
        internal Guid WebApplicationId;

        internal SPRunningJob(SPJobDefinition job)
        {
            WebApplicationId = job.WebApplication.Id;
            JobDefinitionTitle = job.Title;
            JobDefinitionId = job.Id;
            Status = SPRunningJobStatus.Online;
        }

        public Guid JobDefinitionId { get; private set; }

        public string JobDefinitionTitle { get; private set; }

        public SPRunningJobStatus Status { get; private set; }
    }

    public abstract class SPSchedule
    {
        internal static SPSchedule Parse(string text)
        {
            string[] parts = text.Split(' ');
            if (parts.Length != 5 || parts[0] != "daily")
            {
                return null;
            }
            int[] begin = parts[2].Split(':').Select(int.Parse).ToArray();
            int[] end = parts[4].Split(':').Select(int.Parse).ToArray();
            return new SPDailySchedule
            {
                BeginHour = begin[0], BeginMinute = begin[1], BeginSecond = begin[2],
                EndHour = end[0], EndMinute = end[1], EndSecond = end[2],
            };
        }
    }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int BeginSecond { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }

        public override string ToString()
        {
            return string.Format("daily between {0:00}:{1:00}:{2:00} and {3:00}:{4:00}:{5:00}", BeginHour, BeginMinute, BeginSecond, EndHour, EndMinute, EndSecond);
        }
    }

    /// <summary>
    /// A timer job. Update installs it on its web application (a JobDefinition element naming its
    /// type), JobDefinitions gives it back as an object of that type, and the host runs Execute.
    /// </summary>
    public class SPJobDefinition
    {
        internal XElement Element;

        public SPJobDefinition()
        {
        }

        /// <summary>
        /// The server argument is ignored and the job keeps no server, unlike SharePoint's
        /// constructor.
        /// </summary>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Title = name;
            WebApplication = webApplication;
            LockType = lockType;
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public bool IsDisabled { get; set; }

        public SPSchedule Schedule { get; set; }

        public SPJobLockType LockType { get; private set; }

        public SPWebApplication WebApplication { get; internal set; }

        public Guid Id
        {
            get { return Element == null ? Guid.Empty : FarmFile.Id(Element); }
        }

        public virtual void Execute(Guid targetInstanceId)
        {
        }

        internal void Load(XElement element, SPWebApplication application)
        {
            Element = element;
            WebApplication = application;
            Name = FarmFile.Attr(element, "Name");
            Title = element.Attribute("Title") == null ? Name : FarmFile.Attr(element, "Title");
            IsDisabled = FarmFile.Flag(element, "IsDisabled");
            Schedule = SPSchedule.Parse(FarmFile.Attr(element, "Schedule"));
        }

        public void Update()
        {
            if (Element == null)
            {
                Element = new XElement("JobDefinition", new XAttribute("Id", Guid.NewGuid()));
                WebApplication.Element.Add(Element);
            }
            Element.SetAttributeValue("Name", Name);
            Element.SetAttributeValue("Title", Title);
            Element.SetAttributeValue("IsDisabled", IsDisabled ? "true" : "false");
            Element.SetAttributeValue("Schedule", Schedule == null ? null : Schedule.ToString());
            if (GetType() != typeof(SPJobDefinition))
            {
                Element.SetAttributeValue("Type", GetType().AssemblyQualifiedName);
            }
        }

        public void Delete()
        {
            if (Element != null)
            {
                Element.Remove();
                Element = null;
            }
        }
    }

    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly SPWebApplication application;

        internal SPJobDefinitionCollection(SPWebApplication application)
        {
            this.application = application;
        }

        public IEnumerator<SPJobDefinition> GetEnumerator()
        {
            var jobs = new List<SPJobDefinition>();
            foreach (XElement element in application.Element.Elements("JobDefinition"))
            {
                if (element.Attribute("Id") == null)
                {
                    element.SetAttributeValue("Id", Guid.NewGuid());
                }
                string type = FarmFile.Attr(element, "Type");
                var job = type.Length == 0 ? new SPJobDefinition() : (SPJobDefinition)Activator.CreateInstance(Type.GetType(type, true));
                job.Load(element, application);
                jobs.Add(job);
            }
            return jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Microsoft.SharePoint
{
    using Microsoft.SharePoint.Administration;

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

        /// <summary>The site collection or web the feature is activated on; the web service for farm features.</summary>
        public object Parent
        {
            get
            {
                XElement scope = Element.Parent;
                return scope.Name == "Site" ? new SPSite(scope) : scope.Name == "Web" ? (object)new SPWeb(scope) : SPWebService.ContentService;
            }
        }

        public SPFeatureDefinition Definition
        {
            get { return new SPFeatureDefinition(FarmFile.ById("FeatureDefinition", DefinitionId)); }
        }
    }
}
