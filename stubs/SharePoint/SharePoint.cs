// Stand-in for SharePoint's Microsoft.SharePoint: site collections, webs, users, lists, fields,
// folders, items and queries of the in-memory farm read from the farm file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101, WorkflowHistory = 140 }

    public enum SPQueryThrottleOption { Default, Override, Strict }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>The host runs the code as the farm account; here it simply runs it.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    /// <summary>
    /// Ids of the built-in fields. Each is made from its name here, which is the field's internal
    /// name: an item's value of a built-in field is read under that name.
    /// </summary>
    public static class SPBuiltInFieldId
    {
        public static readonly Guid WorkflowInstance = Make("WorkflowInstance");
        public static readonly Guid WorkflowAssociation = Make("WorkflowAssociation");
        public static readonly Guid WorkflowTemplate = Make("WorkflowTemplate");
        public static readonly Guid List = Make("List");
        public static readonly Guid Item = Make("Item");
        public static readonly Guid User = Make("User");
        public static readonly Guid Occurred = Make("Occurred");
        public static readonly Guid Event = Make("Event");
        public static readonly Guid DLC_Description = Make("DLC_Description");
        public static readonly Guid Data = Make("Data");

        private static Dictionary<Guid, string> names;

        internal static Guid Make(string internalName)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("builtin:" + internalName)));
            }
        }

        internal static string NameOf(Guid id)
        {
            if (names == null)
            {
                names = new Dictionary<Guid, string>();
                foreach (var field in typeof(SPBuiltInFieldId).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                {
                    names[(Guid)field.GetValue(null)] = field.Name;
                }
            }
            string found;
            return names.TryGetValue(id, out found) ? found : null;
        }
    }

    public class SPSite : IDisposable
    {
        internal readonly XElement Element;

        internal SPSite(XElement element)
        {
            Element = element;
        }

        public Guid ID
        {
            get { return FarmFile.Id(Element); }
        }

        public string Url
        {
            get { return FarmFile.Attr(Element, "Url").TrimEnd('/'); }
        }

        public SPWebApplication WebApplication
        {
            get { return new SPWebApplication(Element.Parent); }
        }

        public SPWebCollection AllWebs
        {
            get { return new SPWebCollection(Element.Descendants("Web").Select(e => new SPWeb(e))); }
        }

        public void Dispose()
        {
        }
    }

    public class SPSiteCollection : SPElementCollection<SPSite>
    {
        internal SPSiteCollection(IEnumerable<SPSite> items)
            : base(items)
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement Element;

        internal SPWeb(XElement element)
        {
            Element = element;
        }

        public Guid ID
        {
            get { return FarmFile.Id(Element); }
        }

        public string Title
        {
            get { return FarmFile.Attr(Element, "Title"); }
        }

        /// <summary>The web's part of its URL: empty for a site's root web.</summary>
        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public string ServerRelativeUrl
        {
            get
            {
                string parent = Element.Parent.Name == "Web" ? new SPWeb(Element.Parent).ServerRelativeUrl : new Uri(Site.Url + "/").AbsolutePath;
                return Name.Length == 0 ? parent : parent.TrimEnd('/') + "/" + Name;
            }
        }

        public string Url
        {
            get { return new Uri(new Uri(Site.Url), ServerRelativeUrl).AbsoluteUri.TrimEnd('/'); }
        }

        public SPSite Site
        {
            get { return new SPSite(Element.Ancestors("Site").First()); }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(Element.Elements("List").Select(e => new SPList(e))); }
        }

        public SPUserCollection SiteUsers
        {
            get { return new SPUserCollection(Site.Element.Elements("User").Select(e => new SPUser(e))); }
        }

        public void Dispose()
        {
        }
    }

    public class SPWebCollection : SPElementCollection<SPWeb>
    {
        internal SPWebCollection(IEnumerable<SPWeb> items)
            : base(items)
        {
        }
    }

    public class SPUser
    {
        internal readonly XElement Element;

        internal SPUser(XElement element)
        {
            Element = element;
        }

        public int ID
        {
            get { return int.Parse(FarmFile.Attr(Element, "Id")); }
        }

        public string LoginName
        {
            get { return FarmFile.Attr(Element, "LoginName"); }
        }
    }

    public class SPUserCollection : SPElementCollection<SPUser>
    {
        internal SPUserCollection(IEnumerable<SPUser> items)
            : base(items)
        {
        }

        public SPUser GetByID(int id)
        {
            SPUser user = Items.FirstOrDefault(u => u.ID == id);
            if (user == null)
            {
                throw new SPException("User cannot be found.");
            }
            return user;
        }
    }

    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A user field's value, "id;#name".</summary>
    public class SPFieldUserValue
    {
        public SPFieldUserValue(SPWeb web, string fieldValue)
        {
            int separator = fieldValue.IndexOf(";#", StringComparison.Ordinal);
            LookupId = int.Parse(separator < 0 ? fieldValue : fieldValue.Substring(0, separator), CultureInfo.InvariantCulture);
            User = web.SiteUsers.Items.FirstOrDefault(u => u.ID == LookupId);
        }

        public int LookupId { get; private set; }

        public SPUser User { get; private set; }
    }

    public class SPList
    {
        internal readonly XElement Element;

        internal SPList(XElement element)
        {
            Element = element;
        }

        public Guid ID
        {
            get { return FarmFile.Id(Element); }
        }

        public string Title
        {
            get { return FarmFile.Attr(Element, "Title"); }
        }

        public SPListTemplateType BaseTemplate
        {
            get { return (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), FarmFile.Attr(Element, "Template")); }
        }

        public SPWeb ParentWeb
        {
            get { return new SPWeb(Element.Parent); }
        }

        public string ParentWebUrl
        {
            get { return ParentWeb.ServerRelativeUrl; }
        }

        public string DefaultViewUrl
        {
            get { return RootFolder.ServerRelativeUrl + "/AllItems.aspx"; }
        }

        /// <summary>Items and folders at every level.</summary>
        public int ItemCount
        {
            get { return AllItemElements().Count(); }
        }

        public SPFolder RootFolder
        {
            get { return new SPFolder(this, Element); }
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(Element.Elements("Field").Select(e => new SPField(e))); }
        }

        public bool EnableThrottling { get; set; }

        public void Update()
        {
        }

        /// <summary>
        /// The items of the query's folder (the root folder if none): its own children, or with
        /// Scope="RecursiveAll" every item and folder below it, or with Scope="Recursive" every item
        /// below it. They come in ID order, RowLimit at a time, the next page after the position.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement folder = query.Folder == null ? Element : query.Folder.Element;
            string attributes = query.ViewAttributes ?? string.Empty;
            IEnumerable<XElement> found;
            if (attributes.Contains("Scope=\"RecursiveAll\""))
            {
                found = folder.Descendants().Where(IsItem);
            }
            else if (attributes.Contains("Scope=\"Recursive\""))
            {
                found = folder.Descendants("Item");
            }
            else
            {
                found = folder.Elements().Where(IsItem);
            }
            AllItemElements();
            List<SPListItem> items = found.Select(e => new SPListItem(this, e)).OrderBy(i => i.ID).ToList();
            if (query.ListItemCollectionPosition != null)
            {
                int after = query.ListItemCollectionPosition.LastId;
                items = items.Where(i => i.ID > after).ToList();
            }
            SPListItemCollectionPosition next = null;
            if (query.RowLimit > 0 && items.Count > query.RowLimit)
            {
                items = items.Take((int)query.RowLimit).ToList();
                next = new SPListItemCollectionPosition("Paged=TRUE&p_ID=" + items[items.Count - 1].ID);
            }
            return new SPListItemCollection(items, next);
        }

        private static bool IsItem(XElement element)
        {
            return element.Name == "Item" || element.Name == "Folder";
        }

        /// <summary>Every item and folder of the list; one without an Id gets the next free one.</summary>
        internal IEnumerable<XElement> AllItemElements()
        {
            List<XElement> all = Element.Descendants().Where(IsItem).ToList();
            int next = all.Select(e => FarmFile.Attr(e, "Id")).Where(v => v.Length > 0).Select(int.Parse).DefaultIfEmpty(0).Max();
            foreach (XElement element in all.Where(e => e.Attribute("Id") == null))
            {
                element.SetAttributeValue("Id", ++next);
            }
            return all;
        }
    }

    public class SPListCollection : SPElementCollection<SPList>
    {
        internal SPListCollection(IEnumerable<SPList> items)
            : base(items)
        {
        }
    }

    public class SPField
    {
        internal readonly XElement Element;

        internal SPField(XElement element)
        {
            Element = element;
        }

        public string InternalName
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public Guid Id
        {
            get
            {
                string id = FarmFile.Attr(Element, "Id");
                return id.Length > 0 ? new Guid(id) : SPBuiltInFieldId.Make(InternalName);
            }
        }

        /// <summary>Turns the farm file's text of a value into the field type's value.</summary>
        internal object Parse(string text)
        {
            switch (FarmFile.Attr(Element, "Type"))
            {
                case "DateTime":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case "Integer":
                case "Counter":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Number":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean":
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                default:
                    return text;
            }
        }
    }

    public class SPFieldCollection : SPElementCollection<SPField>
    {
        internal SPFieldCollection(IEnumerable<SPField> items)
            : base(items)
        {
        }

        public bool ContainsField(string fieldName)
        {
            return Items.Any(f => f.InternalName == fieldName);
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            SPField field = Items.FirstOrDefault(f => f.InternalName == internalName);
            if (field == null)
            {
                throw new ArgumentException("Field " + internalName + " does not exist.");
            }
            return field;
        }
    }

    public class SPFolder
    {
        private readonly SPList list;
        internal readonly XElement Element;

        internal SPFolder(SPList list, XElement element)
        {
            this.list = list;
            Element = element;
        }

        /// <summary>The folder's name; a list's root folder is named by the list's URL.</summary>
        public string Name
        {
            get { return Element.Name == "List" ? FarmFile.Attr(Element, "Url").Split('/').Last() : FarmFile.Attr(Element, "Name"); }
        }

        public string ServerRelativeUrl
        {
            get
            {
                if (Element.Name == "List")
                {
                    return list.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + FarmFile.Attr(Element, "Url");
                }
                return new SPFolder(list, Element.Parent).ServerRelativeUrl + "/" + Name;
            }
        }

        /// <summary>Items and folders directly in this folder.</summary>
        public int ItemCount
        {
            get { return Element.Elements().Count(e => e.Name == "Item" || e.Name == "Folder"); }
        }

        public SPFolderCollection SubFolders
        {
            get { return new SPFolderCollection(Element.Elements("Folder").Select(e => new SPFolder(list, e))); }
        }
    }

    public class SPFolderCollection : SPElementCollection<SPFolder>
    {
        internal SPFolderCollection(IEnumerable<SPFolder> items)
            : base(items)
        {
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        internal readonly XElement Element;

        internal SPListItem(SPList list, XElement element)
        {
            this.list = list;
            Element = element;
        }

        public int ID
        {
            get { return int.Parse(FarmFile.Attr(Element, "Id"), CultureInfo.InvariantCulture); }
        }

        public SPList ParentList
        {
            get { return list; }
        }

        public SPWeb Web
        {
            get { return list.ParentWeb; }
        }

        /// <summary>The folder, when this item is one; null for an item.</summary>
        public SPFolder Folder
        {
            get { return Element.Name == "Folder" ? new SPFolder(list, Element) : null; }
        }

        /// <summary>A field's value, null when the item has none, typed by the list's field.</summary>
        public object this[Guid fieldId]
        {
            get
            {
                SPField field = list.Fields.FirstOrDefault(f => f.Id == fieldId);
                string name = field != null ? field.InternalName : SPBuiltInFieldId.NameOf(fieldId);
                XAttribute value = name == null ? null : Element.Attribute(name);
                if (value == null)
                {
                    return null;
                }
                return field != null ? field.Parse(value.Value) : value.Value;
            }
        }
    }

    public class SPListItemCollection : SPElementCollection<SPListItem>
    {
        internal SPListItemCollection(IEnumerable<SPListItem> items, SPListItemCollectionPosition position)
            : base(items)
        {
            ListItemCollectionPosition = position;
        }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; private set; }
    }

    /// <summary>Where the next page of a query starts: after the item whose ID it names.</summary>
    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string pagingInfo)
        {
            PagingInfo = pagingInfo;
        }

        public string PagingInfo { get; private set; }

        internal int LastId
        {
            get
            {
                foreach (string part in PagingInfo.Split('&'))
                {
                    if (part.StartsWith("p_ID=", StringComparison.Ordinal))
                    {
                        return int.Parse(part.Substring(5), CultureInfo.InvariantCulture);
                    }
                }
                return 0;
            }
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }

        public string ViewFields { get; set; }

        public string ViewAttributes { get; set; }

        public uint RowLimit { get; set; }

        public SPFolder Folder { get; set; }

        public SPQueryThrottleOption QueryThrottleMode { get; set; }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowHistoryEventType { None, WorkflowStarted, WorkflowCancelled, WorkflowError, WorkflowComment }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl
    {
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class ListViewWebPart
    {
    }
}
