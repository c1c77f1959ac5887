// Stand-in for SharePoint's client object model (CSOM): a client context on a web of the farm
// stand-in's in-memory farm (SP_FARM). Requests run at once; Load and ExecuteQuery only mark what a
// real client would fetch. Form pages a list has not customized are SharePoint's stock form page,
// holding one list form web part; customized ones are File elements whose WebPart children hold their
// web parts' XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client.WebParts;

namespace Microsoft.SharePoint.Client
{
    public enum PageType
    {
        Invalid = -1, DefaultView = 0, NormalView = 1, DialogView = 2, View = 3, DisplayForm = 4, DisplayFormDialog = 5,
        EditForm = 6, EditFormDialog = 7, NewForm = 8, NewFormDialog = 9, SolutionForm = 10, PAGE_MAXITEMS = 11
    }

    public enum FieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, Threading,
        Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User, Recurrence, CrossProjectLink, ModStat, Error,
        ContentTypeId, PageSeparator, ThreadIndex, WorkflowStatus, AllDayEvent, WorkflowEventType, Geolocation, OutcomeChoice, MaxItems
    }

    public class ClientRuntimeContext : IDisposable
    {
        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl.TrimEnd('/');
        }

        public string Url { get; private set; }

        public ICredentials Credentials { get; set; }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
        {
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects)
        {
            // The stub gives the items at once. CSOM's LoadQuery returns a result that is filled
            // only when ExecuteQuery runs.
            return clientObjects.ToList();
        }

        public virtual void ExecuteQuery()
        {
        }

        public void Dispose()
        {
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl)
            : base(webFullUrl)
        {
            using (var site = new SPSite(webFullUrl))
            {
                // This stub looks the web up at once and throws WebException when no web of the
                // farm has that URL. CSOM's constructor does not contact the server.
                SPWeb web = site.AllWebs.FirstOrDefault(w => w.Url.Equals(Url, StringComparison.OrdinalIgnoreCase)) ?? throw new WebException("No web at " + webFullUrl);
                Web = new Web(this, web);
            }
        }

        public Web Web { get; private set; }
    }

    public class ClientObject
    {
        internal ClientObject(ClientRuntimeContext context)
        {
            Context = context;
        }

        public ClientRuntimeContext Context { get; private set; }
    }

    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
    {
        private readonly List<T> items;

        internal ClientObjectCollection(ClientRuntimeContext context, IEnumerable<T> items)
            : base(context)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class ClientObjectQueryableExtension
    {
        public static IEnumerable<T> IncludeWithDefaultProperties<T>(this ClientObjectCollection<T> collection, params Expression<Func<T, object>>[] retrievals)
        {
            return collection;
        }
    }

    public class Web : ClientObject
    {
        internal readonly SPWeb SPWeb;

        internal Web(ClientRuntimeContext context, SPWeb web)
            : base(context)
        {
            SPWeb = web;
        }

        public string Url
        {
            get { return SPWeb.Url; }
        }

        public string ServerRelativeUrl
        {
            get { return SPWeb.ServerRelativeUrl; }
        }

        public ListCollection Lists
        {
            get { return new ListCollection(this); }
        }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(this, serverRelativeUrl);
        }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web web;

        internal ListCollection(Web web)
            : base(web.Context, web.SPWeb.Lists.Select(l => new List(web, l)))
        {
            this.web = web;
        }

        public List GetByTitle(string title)
        {
            // The stub throws here when no list has the title, ignoring case. CSOM's GetByTitle
            // returns a list object, and the ServerException comes from ExecuteQuery.
            return this.FirstOrDefault(l => l.Title.Equals(title, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
        }
    }

    public class ServerException : Exception
    {
        public ServerException(string message)
            : base(message)
        {
        }
    }

    public class List : ClientObject
    {
        internal readonly Web Web;
        internal readonly SPList SPList;

        internal List(Web web, SPList list)
            : base(web.Context)
        {
            Web = web;
            SPList = list;
        }

        public string Title
        {
            get { return SPList.Title; }
        }

        public Folder RootFolder
        {
            get { return new Folder(this, SPList.RootFolder); }
        }

        /// <summary>The folder of the list's form pages: the root folder, or its Forms folder in a library.</summary>
        private string FormsFolder
        {
            get { return SPList.RootFolder.ServerRelativeUrl + (SPList.BaseType == SPBaseType.DocumentLibrary ? "/Forms" : string.Empty); }
        }

        private string FormUrl(string attribute, string page)
        {
            string url = FarmFile.Attr(SPList.Element, attribute);
            return url.Length > 0 ? url : FormsFolder + "/" + page;
        }

        public string DefaultDisplayFormUrl
        {
            get { return FormUrl("DefaultDisplayFormUrl", "DispForm.aspx"); }
            // The setter writes the farm element at once, and List.Update below does nothing. In
            // CSOM such changes are sent only through Update and ExecuteQuery.
            set { SPList.Element.SetAttributeValue("DefaultDisplayFormUrl", value); }
        }

        public string DefaultEditFormUrl
        {
            get { return FormUrl("DefaultEditFormUrl", "EditForm.aspx"); }
            set { SPList.Element.SetAttributeValue("DefaultEditFormUrl", value); }
        }

        public string DefaultNewFormUrl
        {
            get { return FormUrl("DefaultNewFormUrl", "NewForm.aspx"); }
            set { SPList.Element.SetAttributeValue("DefaultNewFormUrl", value); }
        }

        /// <summary>The list's display, edit and new forms.</summary>
        public ClientObjectCollection<Form> Forms
        {
            get
            {
                // The stub always gives these three forms at the stock paths, even when a default
                // form URL points elsewhere. CSOM gives the forms the list really has.
                return new ClientObjectCollection<Form>(Context, new[]
                {
                    new Form(Context, FormsFolder + "/DispForm.aspx", PageType.DisplayForm),
                    new Form(Context, FormsFolder + "/EditForm.aspx", PageType.EditForm),
                    new Form(Context, FormsFolder + "/NewForm.aspx", PageType.NewForm),
                });
            }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, SPList.Fields.Select(Field.Of)); }
        }

        /// <summary>The list's items; the query's view selects nothing narrower here than every item.</summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(Context, SPList.Items.Select(i => new ListItem(this, i)));
        }

        public void Update()
        {
        }
    }

    public class Form : ClientObject
    {
        internal Form(ClientRuntimeContext context, string serverRelativeUrl, PageType formType)
            : base(context)
        {
            ServerRelativeUrl = serverRelativeUrl;
            FormType = formType;
        }

        public string ServerRelativeUrl { get; private set; }

        public PageType FormType { get; private set; }
    }

    public class Folder : ClientObject
    {
        private readonly List list;
        private readonly SPFolder folder;

        internal Folder(List list, SPFolder folder)
            : base(list.Context)
        {
            this.list = list;
            this.folder = folder;
        }

        public string ServerRelativeUrl
        {
            get { return folder.ServerRelativeUrl; }
        }

        public FileCollection Files
        {
            // In this stub every folder of a list gets the same collection, so where Add puts a
            // file depends only on its URL, not on this folder. In CSOM a folder's Files adds into
            // that folder.
            get { return new FileCollection(list); }
        }
    }

    public class FileCreationInformation
    {
        public string Url { get; set; }

        public Stream ContentStream { get; set; }

        public bool Overwrite { get; set; }
    }

    public class FileCollection : ClientObject
    {
        private readonly List list;

        internal FileCollection(List list)
            : base(list.Context)
        {
            this.list = list;
        }

        /// <summary>Adds the file at its URL: server-relative, or relative to the web; its folders must be the list's.</summary>
        public File Add(FileCreationInformation parameters)
        {
            // Overwrite is never read here. In CSOM, adding over an existing file with Overwrite
            // false fails.
            string url = parameters.Url.StartsWith("/", StringComparison.Ordinal) ? parameters.Url : list.Web.ServerRelativeUrl.TrimEnd('/') + "/" + parameters.Url;
            var content = new MemoryStream();
            parameters.ContentStream.CopyTo(content);
            File.Store(list.Web, url, content.ToArray());
            return new File(list.Web, url);
        }
    }

    public class File : ClientObject
    {
        internal readonly Web Web;
        internal readonly string ServerRelativeUrl;

        internal File(Web web, string serverRelativeUrl)
            : base(web.Context)
        {
            Web = web;
            ServerRelativeUrl = serverRelativeUrl;
        }

        /// <summary>The File element at the URL in its list's folders, or null when the page is the stock one.</summary>
        internal XElement Element
        {
            get
            {
                SPFile file = Web.SPWeb.GetFile(ServerRelativeUrl);
                return file.Exists ? file.Element : null;
            }
        }

        /// <summary>The list whose folders hold the URL.</summary>
        internal SPList List
        {
            get { return Web.SPWeb.Lists.Where(l => ServerRelativeUrl.StartsWith(l.RootFolder.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)).OrderByDescending(l => l.RootFolder.ServerRelativeUrl.Length).FirstOrDefault(); }
        }

        /// <summary>The file's bytes: its own, or the stock form page's.</summary>
        internal byte[] Content
        {
            get
            {
                XElement element = Element;
                if (element != null)
                {
                    return new SPFile(element).OpenBinary();
                }
                string stock = Path.Combine(Path.GetDirectoryName(typeof(SPWeb).Assembly.Location), "Template", "Pages", "form.aspx");
                return List != null && System.IO.File.Exists(stock) ? System.IO.File.ReadAllBytes(stock) : null;
            }
        }

        internal static void Store(Web web, string serverRelativeUrl, byte[] content)
        {
            var file = new File(web, serverRelativeUrl);
            SPList list = file.List ?? throw new ServerException("No list holds " + serverRelativeUrl);
            string relative = serverRelativeUrl.Substring(list.RootFolder.ServerRelativeUrl.Length + 1);
            SPFolder folder = list.RootFolder;
            string[] parts = relative.Split('/');
            foreach (string part in parts.Take(parts.Length - 1))
            {
                folder = folder.SubFolders.FirstOrDefault(f => f.Name.Equals(part, StringComparison.OrdinalIgnoreCase)) ?? folder.SubFolders.Add(part);
            }
            folder.Files.Add(parts.Last(), content);
        }

        public LimitedWebPartManager GetLimitedWebPartManager(PersonalizationScope scope)
        {
            // The stub ignores the scope. In CSOM the scope chooses user or shared
            // personalization.
            return new LimitedWebPartManager(this);
        }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        internal ListItemCollection(ClientRuntimeContext context, IEnumerable<ListItem> items)
            : base(context, items)
        {
        }
    }

    public class ListItem : ClientObject
    {
        private readonly List list;
        private readonly SPListItem item;

        internal ListItem(List list, SPListItem item)
            : base(list.Context)
        {
            this.list = list;
            this.item = item;
        }

        /// <summary>The item's values by internal name, typed as CSOM types them (lookups, users and URLs as value objects).</summary>
        public Dictionary<string, object> FieldValues
        {
            get
            {
                var values = new Dictionary<string, object> { { "ID", item.ID } };
                foreach (SPField column in list.SPList.Fields)
                {
                    object value = item[column.InternalName];
                    string text = item.Stored(column.InternalName);
                    if (text == null)
                    {
                        values[column.InternalName] = value;
                        continue;
                    }
                    switch (column.Type)
                    {
                        case SPFieldType.Lookup:
                        case SPFieldType.User:
                            FieldLookupValue[] lookups = text.Split(new[] { ";#" }, StringSplitOptions.None).Select((part, i) => new { part, i }).GroupBy(p => p.i / 2)
                                .Select(g => column.Type == SPFieldType.User ? new FieldUserValue(g.First().part, g.Last().part) : new FieldLookupValue(g.First().part, g.Last().part)).ToArray();
                            values[column.InternalName] = FarmFile.Flag(column.Element, "Mult") ? (object)(column.Type == SPFieldType.User ? lookups.Cast<FieldUserValue>().ToArray() : lookups) : lookups.FirstOrDefault();
                            break;
                        case SPFieldType.URL:
                            string[] url = text.Split(new[] { ", " }, 2, StringSplitOptions.None);
                            values[column.InternalName] = new FieldUrlValue { Url = url[0], Description = url.Length > 1 ? url[1] : string.Empty };
                            break;
                        case SPFieldType.MultiChoice:
                            values[column.InternalName] = text.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                            break;
                        default:
                            values[column.InternalName] = value;
                            break;
                    }
                }
                return values;
            }
        }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal FieldCollection(ClientRuntimeContext context, IEnumerable<Field> fields)
            : base(context, fields)
        {
        }
    }

    public class Field
    {
        public string InternalName { get; internal set; }

        public bool Hidden { get; internal set; }

        public bool ReadOnlyField { get; internal set; }

        public FieldType FieldTypeKind { get; internal set; }

        internal static Field Of(SPField field)
        {
            Field result = field.Type == SPFieldType.User ? new FieldUser() : field.Type == SPFieldType.Lookup ? new FieldLookup() : new Field();
            result.InternalName = field.InternalName;
            result.Hidden = field.Hidden;
            result.ReadOnlyField = field.ReadOnlyField;
            result.FieldTypeKind = (FieldType)(int)field.Type;
            var lookup = result as FieldLookup;
            if (lookup != null)
            {
                lookup.AllowMultipleValues = FarmFile.Flag(field.Element, "Mult");
            }
            return result;
        }
    }

    public class FieldLookup : Field
    {
        public bool AllowMultipleValues { get; internal set; }
    }

    public class FieldUser : FieldLookup
    {
    }

    public class FieldLookupValue
    {
        public FieldLookupValue()
        {
        }

        internal FieldLookupValue(string id, string value)
        {
            LookupId = int.Parse(id);
            LookupValue = value;
        }

        public int LookupId { get; set; }

        public string LookupValue { get; set; }
    }

    public class FieldUserValue : FieldLookupValue
    {
        internal FieldUserValue(string id, string value)
            : base(id, value)
        {
        }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }

        public string Description { get; set; }
    }
}

namespace Microsoft.SharePoint.Client.WebParts
{
    public enum PersonalizationScope { User, Shared }

    /// <summary>The web parts of a page; a stock form page holds the list's form web part.</summary>
    public class LimitedWebPartManager : ClientObject
    {
        internal readonly File Page;

        internal LimitedWebPartManager(File page)
            : base(page.Context)
        {
            Page = page;
        }

        public ClientObjectCollection<WebPartDefinition> WebParts
        {
            get
            {
                XElement element = Page.Element;
                IEnumerable<XElement> parts = element != null ? element.Elements("WebPart") : Page.List == null ? Enumerable.Empty<XElement>() : new[] { StockFormPart(Page.List) };
                return new ClientObjectCollection<WebPartDefinition>(Context, parts.Select(p => new WebPartDefinition(Context, p)));
            }
        }

        /// <summary>The list form web part of a stock form page.</summary>
        private static XElement StockFormPart(SPList list)
        {
            XNamespace v3 = "http://schemas.microsoft.com/WebPart/v3";
            return new XElement("WebPart", new XAttribute("Id", list.ID), new XAttribute("Title", list.Title), new XAttribute("Zone", "Main"), new XAttribute("ZoneIndex", 1),
                new XElement(v3 + "webParts", new XElement(v3 + "webPart", new XElement(v3 + "metaData", new XElement(v3 + "type", new XAttribute("name", "Microsoft.SharePoint.WebPartPages.ListFormWebPart, Microsoft.SharePoint"))),
                    new XElement(v3 + "data", new XElement(v3 + "properties",
                        new XElement(v3 + "property", new XAttribute("name", "Title"), list.Title),
                        new XElement(v3 + "property", new XAttribute("name", "ListName"), list.ID.ToString("B").ToUpperInvariant()),
                        new XElement(v3 + "property", new XAttribute("name", "TemplateName"), "ListForm"),
                        new XElement(v3 + "property", new XAttribute("name", "TitleUrl"), list.ParentWeb.Url + "/" + FarmFile.Attr(list.Element, "Url")))))));
        }
    }

    public class WebPartDefinition : ClientObject
    {
        internal readonly XElement Element;

        internal WebPartDefinition(ClientRuntimeContext context, XElement element)
            : base(context)
        {
            Element = element;
        }

        public Guid Id
        {
            get { return new Guid(FarmFile.Attr(Element, "Id")); }
        }

        public string ZoneId
        {
            get { return FarmFile.Attr(Element, "Zone"); }
        }

        public WebPart WebPart
        {
            get { return new WebPart { Title = FarmFile.Attr(Element, "Title"), ZoneIndex = int.Parse(FarmFile.Attr(Element, "ZoneIndex")), Hidden = FarmFile.Flag(Element, "Hidden") }; }
        }
    }

    public class WebPart
    {
        public string Title { get; internal set; }

        public int ZoneIndex { get; internal set; }

        public bool Hidden { get; internal set; }

        public Dictionary<string, object> Properties
        {
            // The stub holds only Title. CSOM's Properties holds all of the web part's loaded
            // properties.
            get { return new Dictionary<string, object> { { "Title", Title } }; }
        }
    }
}
