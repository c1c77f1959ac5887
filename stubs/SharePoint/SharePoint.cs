// Stand-in for SharePoint's Microsoft.SharePoint: site collections, webs, users and groups,
// permissions, lists, fields, content types, folders, files, items and queries of the in-memory
// farm read from the farm file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101, WorkflowHistory = 140 }

    public enum SPQueryThrottleOption { Default, Override, Strict }

    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }

    public enum SPFieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL,
        Computed, Threading, Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User,
        Recurrence, CrossProjectLink, ModStat, Error, ContentTypeId, PageSeparator, ThreadIndex,
        WorkflowStatus, AllDayEvent, WorkflowEventType, MaxItems
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        /// <summary>
        /// Only these permissions are declared; SharePoint's enum has many more, such as ViewPages
        /// and Open, which code here cannot name.
        /// </summary>
        EmptyMask = 0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ManageLists = 0x800,
        ManagePermissions = 0x2000000,
        ManageWeb = 0x40000000,
        /// <summary>
        /// Every bit is set here; SharePoint's FullMask is 0x7FFFFFFFFFFFFFFF with the top bit
        /// clear, so comparisons against that number differ.
        /// </summary>
        FullMask = ulong.MaxValue
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code as the farm account: every permission check passes meanwhile.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // Only this thread's Elevated flag is raised. The current user stays the same, and
            // SPWeb.DoesUserHavePermissions(permissions) is what passes on the flag. SharePoint
            // runs the code under the application pool identity, and sites opened inside it act as
            // the system account.
            bool was = FarmFile.Elevated;
            FarmFile.Elevated = true;
            try
            {
                secureCode();
            }
            finally
            {
                FarmFile.Elevated = was;
            }
        }
    }

    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Ids of the built-in fields. Each is made from its name here, which is the field's internal
    /// name: an item's value of a built-in field is read under that name.
    /// </summary>
    public static class SPBuiltInFieldId
    {
        /// <summary>
        /// These ids are MD5 hashes of "builtin:" plus the name, not SharePoint's fixed field ids,
        /// so they equal only other ids made by Make. Created is given a fixed Guid instead.
        /// </summary>
        public static readonly Guid ID = Make("ID");
        public static readonly Guid Title = Make("Title");
        public static readonly Guid Modified = Make("Modified");
        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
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

    /// <summary>The site and web of the current request: the web whose URL the request's URL starts with.</summary>
    public class SPContext
    {
        private SPContext(SPWeb web)
        {
            Web = web;
        }

        public static SPContext Current
        {
            get
            {
                // A new context is built on each call by matching the request URL to the longest
                // web URL it starts with. It is null outside a request or when no web matches;
                // SharePoint keeps one context per request.
                HttpContext http = HttpContext.Current;
                if (http == null)
                {
                    return null;
                }
                string url = http.Request.Url.GetLeftPart(UriPartial.Path).ToLowerInvariant();
                SPWeb best = null;
                foreach (XElement element in FarmFile.Root.Descendants("Web"))
                {
                    var web = new SPWeb(element);
                    string webUrl = web.Url.ToLowerInvariant() + "/";
                    if ((url + "/").StartsWith(webUrl, StringComparison.Ordinal) && (best == null || web.Url.Length > best.Url.Length))
                    {
                        best = web;
                    }
                }
                return best == null ? null : new SPContext(best);
            }
        }

        public SPWeb Web { get; private set; }

        public SPSite Site
        {
            get { return Web.Site; }
        }

        /// <summary>The list of the request: its List parameter (an id), else the list whose URL the request is in.</summary>
        public SPList List
        {
            get
            {
                HttpRequest request = HttpContext.Current.Request;
                Guid id;
                if (Guid.TryParse(request.QueryString["List"] ?? string.Empty, out id))
                {
                    return Web.Lists[id];
                }
                try
                {
                    return Web.GetList(Uri.UnescapeDataString(request.Url.AbsolutePath));
                }
                catch (System.IO.FileNotFoundException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The item of the request: its ID parameter in the list of the request; on a new form, a new
        /// item of the ContentTypeID parameter's content type.
        /// </summary>
        public SPListItem ListItem
        {
            get
            {
                int id;
                SPList list = List;
                if (list != null && FormContext.FormMode == Microsoft.SharePoint.WebControls.SPControlMode.New)
                {
                    SPListItem item = list.Items.Add();
                    item.Element.SetAttributeValue("ContentTypeId", HttpContext.Current.Request.QueryString["ContentTypeID"]);
                    return item;
                }
                return list != null && int.TryParse(HttpContext.Current.Request.QueryString["ID"], out id) ? list.GetItemById(id) : null;
            }
        }

        public SPFormContext FormContext
        {
            // Each access builds a new form context from the page name, so a FormMode set on it is
            // gone at the next access; in SharePoint the request's form context keeps a mode once
            // set.
            get { return new SPFormContext(HttpContext.Current.Request.Url.AbsolutePath); }
        }
    }

    /// <summary>The form of the request: display, edit or new, by its page.</summary>
    public class SPFormContext
    {
        internal SPFormContext(string path)
        {
            string page = System.IO.Path.GetFileName(path).ToLowerInvariant();
            FormMode = page == "dispform.aspx" ? Microsoft.SharePoint.WebControls.SPControlMode.Display
                : page == "editform.aspx" ? Microsoft.SharePoint.WebControls.SPControlMode.Edit
                : page == "newform.aspx" ? Microsoft.SharePoint.WebControls.SPControlMode.New
                : Microsoft.SharePoint.WebControls.SPControlMode.Invalid;
        }

        public Microsoft.SharePoint.WebControls.SPControlMode FormMode { get; set; }
    }

    public class SPUserToken
    {
        internal SPUserToken(string login)
        {
            Login = login;
        }

        internal string Login { get; private set; }
    }

    public partial class SPSite : IDisposable
    {
        internal readonly XElement Element;

        internal SPSite(XElement element)
        {
            Element = element;
        }

        public SPSite(Guid id)
            : this(Find(id))
        {
        }

        /// <summary>
        /// The token is not used: the site is opened as the current user (FarmFile.CurrentLogin),
        /// whereas SharePoint opens it as the token's user.
        /// </summary>
        public SPSite(Guid id, SPUserToken token)
            : this(id)
        {
        }

        private readonly string requestUrl;

        /// <summary>The site collection whose URL the given URL starts with.</summary>
        public SPSite(string requestUrl)
            : this(FarmFile.Root.Descendants("Site")
                .Where(e => (requestUrl.TrimEnd('/') + "/").StartsWith(FarmFile.Attr(e, "Url").TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(e => FarmFile.Attr(e, "Url").Length)
                .FirstOrDefault() ?? throw new System.IO.FileNotFoundException("No site collection at " + requestUrl))
        {
            this.requestUrl = requestUrl;
        }

        private static XElement Find(Guid id)
        {
            XElement element = FarmFile.ById("Site", id);
            if (element == null)
            {
                throw new System.IO.FileNotFoundException("No site collection " + id);
            }
            return element;
        }

        public Guid ID
        {
            get { return FarmFile.Id(Element); }
        }

        public string Url
        {
            get { return FarmFile.Attr(Element, "Url").TrimEnd('/'); }
        }

        /// <summary>The absolute URL of a server-relative URL on this site's host.</summary>
        public string MakeFullUrl(string strUrl)
        {
            return new Uri(new Uri(Url), strUrl).AbsoluteUri;
        }

        public int Port
        {
            get { return new Uri(Url).Port; }
        }

        /// <summary>
        /// Stored only; nothing here refuses an update when it is false, while SharePoint blocks
        /// object-model updates on GET requests unless it is true.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        public SPWebApplication WebApplication
        {
            get { return new SPWebApplication(Element.Parent); }
        }

        public SPWeb RootWeb
        {
            get { return new SPWeb(Element.Element("Web")); }
        }

        public SPWebCollection AllWebs
        {
            get { return new SPWebCollection(Element.Descendants("Web").Select(e => new SPWeb(e))); }
        }

        public SPUser SystemAccount
        {
            get { return new SPUser(new XElement("User", new XAttribute("Id", 1073741823), new XAttribute("LoginName", "SHAREPOINT\\system"), new XAttribute("Name", "System Account"))); }
        }

        /// <summary>The web of the URL the site was opened with (the deepest web it lies in), else the root web.</summary>
        public SPWeb OpenWeb()
        {
            if (requestUrl == null)
            {
                return RootWeb;
            }
            string url = Uri.UnescapeDataString(requestUrl).TrimEnd('/') + "/";
            return AllWebs.Where(w => url.StartsWith(w.Url + "/", StringComparison.OrdinalIgnoreCase)).OrderByDescending(w => w.Url.Length).FirstOrDefault() ?? RootWeb;
        }

        public SPWeb OpenWeb(string serverRelativeUrl)
        {
            return AllWebs.FirstOrDefault(w => w.ServerRelativeUrl.TrimEnd('/') == serverRelativeUrl.TrimEnd('/')) ?? throw new System.IO.FileNotFoundException("No web at " + serverRelativeUrl);
        }

        /// <summary>
        /// Does nothing, so the site stays usable after disposal; SharePoint releases the object's
        /// unmanaged resources here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPSiteCollection : SPElementCollection<SPSite>
    {
        internal SPSiteCollection(IEnumerable<SPSite> items, SPWebApplication webApplication)
            : base(items)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }
    }

    public partial class SPWeb : IDisposable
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

        public string Description
        {
            get { return FarmFile.Attr(Element, "Description"); }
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

        /// <summary>
        /// Stored only, as on SPSite: nothing here refuses an update when it is false.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        public CultureInfo Locale
        {
            get { return new CultureInfo(Element.Attribute("Locale") == null ? 1033 : int.Parse(FarmFile.Attr(Element, "Locale"))); }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(Element.Elements("Web").Select(e => new SPWeb(e))); }
        }

        /// <summary>Folders at the web's root (outside any list), such as WorkBoxWorkflows.</summary>
        public SPFolderCollection Folders
        {
            get { return new SPFolderCollection(null, Element, Element.Elements("Folder").Select(e => new SPFolder(null, e))); }
        }

        public SPUserCollection SiteUsers
        {
            get { return new SPUserCollection(Site.Element.Elements("User").Select(e => new SPUser(e))) { Site = Site.Element }; }
        }

        public SPUserCollection SiteAdministrators
        {
            get { return new SPUserCollection(SiteUsers.Where(u => u.IsSiteAdmin)); }
        }

        /// <summary>The current user (see FarmFile.CurrentLogin); a site's first administrator when none is named.</summary>
        public SPUser CurrentUser
        {
            get
            {
                string login = FarmFile.CurrentLogin;
                return login.Length == 0 ? SiteAdministrators.FirstOrDefault() : SiteUsers.Find(login);
            }
        }

        public SPRoleDefinitionCollection RoleDefinitions
        {
            get { return new SPRoleDefinitionCollection(); }
        }

        /// <summary>The list whose root folder or a page of it is at the URL (server-relative or absolute).</summary>
        public SPList GetList(string strUrl)
        {
            Uri absolute;
            string wanted = Uri.UnescapeDataString(Uri.TryCreate(strUrl, UriKind.Absolute, out absolute) ? absolute.AbsolutePath : strUrl).TrimEnd('/');
            foreach (SPList list in Lists)
            {
                string url = list.RootFolder.ServerRelativeUrl;
                if (wanted.Equals(url, StringComparison.OrdinalIgnoreCase) || wanted.StartsWith(url + "/", StringComparison.OrdinalIgnoreCase))
                {
                    return list;
                }
            }
            throw new System.IO.FileNotFoundException("No list at " + strUrl);
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            return FarmFile.Elevated || Permissions.Allow(Element, CurrentUser, permissions);
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissions)
        {
            return Permissions.Allow(Element, SiteUsers.Find(login), permissions);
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

        public SPWeb this[Guid id]
        {
            get { return Items.FirstOrDefault(w => w.ID == id) ?? throw new System.IO.FileNotFoundException("No web " + id); }
        }
    }

    /// <summary>
    /// Who may do what: a site administrator everything; others by the role assignments
    /// (RoleAssignment elements: Member, a login or group name, and Role) of the list, else of the
    /// nearest web that has any. Administrator is every permission, Contributor the item ones,
    /// Reader viewing.
    /// </summary>
    internal static partial class Permissions
    {
        internal static bool Allow(XElement scope, SPUser user, SPBasePermissions wanted)
        {
            if (user == null)
            {
                return false;
            }
            if (user.IsSiteAdmin)
            {
                return true;
            }
            XElement holder = Holder(scope);
            if (holder == null)
            {
                return false;
            }
            SPBasePermissions granted = SPBasePermissions.EmptyMask;
            var names = new HashSet<string>(user.Groups.Select(g => g.Name), StringComparer.OrdinalIgnoreCase) { user.LoginName };
            foreach (XElement assignment in holder.Elements("RoleAssignment").Where(a => names.Contains(FarmFile.Attr(a, "Member"))))
            {
                granted |= Of((SPRoleType)Enum.Parse(typeof(SPRoleType), FarmFile.Attr(assignment, "Role")));
            }
            return (granted & wanted) == wanted;
        }

        /// <summary>The element whose role assignments are in force for the scope: itself, or the nearest one it inherits from.</summary>
        internal static XElement Holder(XElement scope)
        {
            return scope.AncestorsAndSelf().FirstOrDefault(e => e.Elements("RoleAssignment").Any() || FarmFile.Flag(e, "UniqueRoleAssignments"));
        }

        internal static SPBasePermissions Of(SPRoleType role)
        {
            // Each role carries only the bits listed. Reader therefore lacks SharePoint's
            // ViewPages, Open and similar rights, and a check for any permission outside these
            // masks fails for every role but Administrator. Site administrators pass every check
            // earlier in Allow.
            switch (role)
            {
                case SPRoleType.Administrator:
                    return SPBasePermissions.FullMask;
                case SPRoleType.WebDesigner:
                case SPRoleType.Editor:
                    return SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.ManageLists;
                case SPRoleType.Contributor:
                    return SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems;
                case SPRoleType.Reader:
                    return SPBasePermissions.ViewListItems;
                default:
                    return SPBasePermissions.EmptyMask;
            }
        }
    }

    public class SPMember
    {
    }

    public class SPPrincipal : SPMember
    {
        /// <summary>A user's login; a group's name.</summary>
        public virtual string LoginName
        {
            get { return ((SPGroup)this).Name; }
        }
    }

    public partial class SPUser : SPPrincipal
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

        public override string LoginName
        {
            get { return FarmFile.Attr(Element, "LoginName"); }
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public string Email
        {
            get { return FarmFile.Attr(Element, "Email"); }
        }

        public bool IsSiteAdmin
        {
            get { return FarmFile.Flag(Element, "IsSiteAdmin"); }
        }

        public SPUserToken UserToken
        {
            get { return new SPUserToken(LoginName); }
        }

        /// <summary>The site's groups (Group elements) that have this user as a Member.</summary>
        public SPGroupCollection Groups
        {
            get
            {
                XElement site = Element.Parent;
                return new SPGroupCollection(site == null ? Enumerable.Empty<SPGroup>() : site.Elements("Group")
                    .Where(g => g.Elements("Member").Any(m => FarmFile.Attr(m, "Login").Equals(LoginName, StringComparison.OrdinalIgnoreCase)))
                    .Select(g => new SPGroup(g)));
            }
        }
    }

    public partial class SPUserCollection : SPElementCollection<SPUser>
    {
        internal SPUserCollection(IEnumerable<SPUser> items)
            : base(items)
        {
        }

        public SPUser GetByID(int id)
        {
            return Items.FirstOrDefault(u => u.ID == id) ?? throw new SPException("User cannot be found.");
        }
    }

    public partial class SPGroup : SPPrincipal
    {
        internal readonly XElement Element;

        internal SPGroup(XElement element)
        {
            Element = element;
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }
    }

    public partial class SPGroupCollection : SPElementCollection<SPGroup>
    {
        internal SPGroupCollection(IEnumerable<SPGroup> items)
            : base(items)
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

    public partial class SPRoleDefinition
    {
        internal SPRoleDefinition(SPRoleType type)
        {
            Type = type;
        }

        public SPRoleType Type { get; private set; }

        public string Name
        {
            // The name is the enum name, such as Reader or Administrator. SharePoint's built-in
            // definitions have display names such as Read and Full Control, so a lookup by name
            // that works there fails against these.
            get { return Type.ToString(); }
        }
    }

    public partial class SPRoleDefinitionCollection
    {
        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            // A new definition is made for any type, None included, without looking at the web;
            // SharePoint returns the web's own definition object.
            return new SPRoleDefinition(roleType);
        }
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition>
    {
    }

    public partial class SPRoleAssignment
    {
        public SPRoleAssignment(string login, string email, string name, string notes)
        {
            // Email, name and notes are dropped; SharePoint uses them to add the user to the site
            // when needed. Here a member is matched by login alone in Permissions.Allow, so no
            // User element is needed.
            MemberName = login;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }


        public SPRoleAssignment(SPPrincipal principal)
            : this(principal.LoginName, null, null, null)
        {
            Member = principal;
        }

        internal string MemberName { get; private set; }

        public SPPrincipal Member { get; private set; }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
    }

    public partial class SPRoleAssignmentCollection
    {
        private readonly XElement scope;

        internal SPRoleAssignmentCollection(XElement scope)
        {
            this.scope = scope;
        }

        public void Add(SPRoleAssignment assignment)
        {
            // Adding does not require broken inheritance. A list that inherits gets its own
            // RoleAssignment element, and Holder then stops at the list, so the web's assignments
            // no longer count for it; SharePoint throws on adding to an object that inherits. An
            // empty binding collection adds nothing.
            foreach (SPRoleDefinition role in assignment.RoleDefinitionBindings)
            {
                scope.Add(new XElement("RoleAssignment", new XAttribute("Member", assignment.MemberName), new XAttribute("Role", role.Type)));
            }
        }
    }

    public partial class SPListCollection : SPElementCollection<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
            : base(web.Element.Elements("List").Select(e => new SPList(e)))
        {
            this.web = web;
        }

        public SPList this[Guid id]
        {
            get { return Items.FirstOrDefault(l => l.ID == id) ?? throw new ArgumentException("No list " + id); }
        }

        public SPList this[string title]
        {
            get { return Items.FirstOrDefault(l => l.Title == title) ?? throw new ArgumentException("No list " + title); }
        }

        public Guid Add(string title, string description, SPListTemplateType template)
        {
            Guid id = Guid.NewGuid();
            // Libraries also get Lists/ plus the title, and an existing title is not checked.
            // SharePoint places a library at the web's root and refuses a second list with the
            // same title.
            web.Element.Add(new XElement("List", new XAttribute("Id", id), new XAttribute("Title", title), new XAttribute("Description", description),
                new XAttribute("Template", template), new XAttribute("Url", "Lists/" + title)));
            return id;
        }
    }

    public partial class SPList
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

        public string Description
        {
            get { return FarmFile.Attr(Element, "Description"); }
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

        /// <summary>
        /// The list's fields: Field elements (Name, Type, Title, Id, Hidden, ReadOnly), after the ones
        /// every list has: Title, ContentTypeId (hidden), Created and Modified (read-only), ContentType,
        /// FileLeafRef (hidden on lists), and Attachments on lists that are not libraries.
        /// </summary>
        public SPFieldCollection Fields
        {
            get
            {
                var own = Element.Elements("Field").ToList();
                var common = new[]
                {
                    new XElement("Field", new XAttribute("Name", "Title"), new XAttribute("Type", "Text")),
                    new XElement("Field", new XAttribute("Name", "ContentTypeId"), new XAttribute("Type", "ContentTypeId"), new XAttribute("Hidden", "true")),
                    new XElement("Field", new XAttribute("Name", "Created"), new XAttribute("Id", SPBuiltInFieldId.Created), new XAttribute("Type", "DateTime"), new XAttribute("ReadOnly", "true")),
                    new XElement("Field", new XAttribute("Name", "Modified"), new XAttribute("Type", "DateTime"), new XAttribute("ReadOnly", "true")),
                    new XElement("Field", new XAttribute("Name", "Attachments"), new XAttribute("Type", "Attachments")),
                    new XElement("Field", new XAttribute("Name", "ContentType"), new XAttribute("Type", "Computed")),
                    new XElement("Field", new XAttribute("Name", "FileLeafRef"), new XAttribute("Type", "File"), new XAttribute("Hidden", FarmFile.Attr(Element, "Template") != "DocumentLibrary")),
                }.Where(c => FarmFile.Attr(c, "Name") != "Attachments" || FarmFile.Attr(Element, "Template") != "DocumentLibrary").ToArray();
                IEnumerable<XElement> fields = common.Where(c => !own.Any(f => FarmFile.Attr(f, "Name") == FarmFile.Attr(c, "Name"))).Concat(own);
                return new SPFieldCollection(this, fields.Select(e => new SPField(e)));
            }
        }

        /// <summary>Every item (not folder) of the list.</summary>
        public SPListItemCollection Items
        {
            get { return GetItems(new SPQuery { ViewAttributes = "Scope=\"Recursive\"" }); }
        }

        public SPContentTypeCollection ContentTypes
        {
            get { return new SPContentTypeCollection(Element.Elements("ContentType").Select(e => new SPContentType(this, e))); }
        }

        public SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return new SPWorkflowAssociationCollection(Element.Elements("WorkflowAssociation").Select(e => new SPWorkflowAssociation(e))); }
        }

        public SPEventReceiverDefinitionCollection EventReceivers
        {
            get { return new SPEventReceiverDefinitionCollection(Element); }
        }

        public bool HasUniqueRoleAssignments
        {
            get { return Element.Elements("RoleAssignment").Any() || FarmFile.Flag(Element, "UniqueRoleAssignments"); }
        }

        /// <summary>Gives the list role assignments of its own, copied from its web when asked.</summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            Permissions.Break(Element, copyRoleAssignments);
        }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get { return new SPRoleAssignmentCollection(Element); }
        }

        public bool EnableThrottling { get; set; }

        /// <summary>
        /// Does nothing: setters such as Title and Hidden write to the farm at once, whereas in
        /// SharePoint they take effect on Update.
        /// </summary>
        public void Update()
        {
        }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissions)
        {
            return Permissions.Allow(Element, user, permissions);
        }

        public SPListItem GetItemById(int id)
        {
            XElement element = AllItemElements().FirstOrDefault(e => FarmFile.Attr(e, "Id") == id.ToString(CultureInfo.InvariantCulture));
            if (element == null)
            {
                throw new ArgumentException("Item does not exist.");
            }
            return new SPListItem(this, element);
        }

        /// <summary>
        /// The items of the query's folder (the root folder if none) that its CAML Where selects:
        /// the folder's own children, or with Scope="RecursiveAll" every item and folder below it,
        /// or with Scope="Recursive" every item below it. They come in ID order, RowLimit at a
        /// time, the next page after the position.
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
                found = folder.Descendants().Where(e => IsItem(e) && e.Name != "Folder");
            }
            else
            {
                found = folder.Elements().Where(IsItem);
            }
            AllItemElements();
            // CAML OrderBy is not applied, because Caml.Matches reads only the Where part, and
            // results always come in ID order. ViewFields and QueryThrottleMode limit nothing
            // either. SharePoint sorts by the query's OrderBy and enforces its list view
            // threshold.
            List<SPListItem> items = found.Select(e => new SPListItem(this, e)).Where(i => Caml.Matches(query.Query, i)).OrderBy(i => i.ID).ToList();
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
            return new SPListItemCollection(this, items, next);
        }

        /// <summary>Items and folders are items of any list; files are items of a library.</summary>
        internal bool IsItem(XElement element)
        {
            return element.Name == "Item" || element.Name == "Folder" || (element.Name == "File" && BaseType == SPBaseType.DocumentLibrary);
        }

        /// <summary>Every item and folder of the list; one without an Id gets the next free one.</summary>
        internal IEnumerable<XElement> AllItemElements()
        {
            List<XElement> all = Element.Descendants().Where(IsItem).ToList();
            int next = NextId(all) - 1;
            foreach (XElement element in all.Where(e => e.Attribute("Id") == null))
            {
                element.SetAttributeValue("Id", ++next);
            }
            return all;
        }

        internal int NextId(IEnumerable<XElement> all = null)
        {
            return (all ?? Element.Descendants().Where(IsItem)).Select(e => FarmFile.Attr(e, "Id")).Where(v => v.Length > 0).Select(int.Parse).DefaultIfEmpty(0).Max() + 1;
        }

        internal XElement FolderByUrl(string folderUrl)
        {
            if (string.IsNullOrEmpty(folderUrl) || folderUrl.TrimEnd('/').Equals(RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
            {
                return Element;
            }
            XElement found = Element.Descendants("Folder").FirstOrDefault(f => new SPFolder(this, f).ServerRelativeUrl.Equals(folderUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new ArgumentException("No folder " + folderUrl);
            }
            return found;
        }
    }

    public partial class SPField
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

        public string Title
        {
            get { return Element.Attribute("Title") == null ? InternalName : FarmFile.Attr(Element, "Title"); }
            set { Element.SetAttributeValue("Title", value); }
        }

        public SPFieldType Type
        {
            get { return Element.Attribute("Type") == null ? SPFieldType.Text : (SPFieldType)Enum.Parse(typeof(SPFieldType), FarmFile.Attr(Element, "Type")); }
        }

        public bool Required
        {
            get { return FarmFile.Flag(Element, "Required"); }
        }

        public bool Hidden
        {
            get { return FarmFile.Flag(Element, "Hidden"); }
        }

        public bool ReadOnlyField
        {
            get { return FarmFile.Flag(Element, "ReadOnly"); }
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
            switch (Type)
            {
                case SPFieldType.DateTime:
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case SPFieldType.Boolean:
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                default:
                    return text;
            }
        }
    }

    public partial class SPFieldCollection : SPElementCollection<SPField>
    {
        private readonly SPList list;

        internal SPFieldCollection(SPList list, IEnumerable<SPField> items)
            : base(items)
        {
            this.list = list;
        }

        public SPField this[string displayName]
        {
            get { return Items.FirstOrDefault(f => f.Title == displayName || f.InternalName == displayName) ?? throw new ArgumentException("No field " + displayName); }
        }

        public SPField this[Guid id]
        {
            get { return Items.FirstOrDefault(f => f.Id == id) ?? throw new ArgumentException("No field " + id); }
        }

        public bool ContainsField(string fieldName)
        {
            return Items.Any(f => f.InternalName == fieldName || f.Title == fieldName);
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            return Items.FirstOrDefault(f => f.InternalName == internalName) ?? throw new ArgumentException("Field " + internalName + " does not exist.");
        }

        public string Add(string name, SPFieldType type, bool required)
        {
            list.Element.Add(new XElement("Field", new XAttribute("Name", name), new XAttribute("Type", type), new XAttribute("Required", required ? "true" : "false")));
            return name;
        }
    }

    public partial class SPContentTypeId : IEquatable<SPContentTypeId>
    {
        public SPContentTypeId(string id)
        {
            Value = id;
        }

        internal string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>A list's content type: ContentType element (Id, Name) naming its fields by FieldRef.</summary>
    public partial class SPContentType
    {
        private readonly SPList list;
        internal readonly XElement Element;

        internal SPContentType(SPList list, XElement element)
        {
            this.list = list;
            Element = element;
        }

        public SPContentTypeId Id
        {
            get { return new SPContentTypeId(FarmFile.Attr(Element, "Id")); }
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public bool Sealed
        {
            get { return FarmFile.Flag(Element, "Sealed"); }
        }

        public SPFieldCollection Fields
        {
            get
            {
                var names = new HashSet<string>(Element.Elements("FieldRef").Select(f => FarmFile.Attr(f, "Name")));
                return new SPFieldCollection(list, list.Fields.Where(f => names.Contains(f.InternalName)));
            }
        }
    }

    public class SPContentTypeCollection : SPElementCollection<SPContentType>
    {
        internal SPContentTypeCollection(IEnumerable<SPContentType> items)
            : base(items)
        {
        }

        public SPContentType this[SPContentTypeId id]
        {
            get { return Items.FirstOrDefault(c => c.Id.Value.Equals(id.Value, StringComparison.OrdinalIgnoreCase)); }
        }

        public SPContentType this[string name]
        {
            get { return Items.FirstOrDefault(c => c.Name == name); }
        }
    }

    public partial class SPFolder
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

        public bool Exists
        {
            get { return Element.Parent != null || Element.Name == "Farm"; }
        }

        public string ServerRelativeUrl
        {
            get
            {
                if (Element.Name == "List")
                {
                    return list.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + FarmFile.Attr(Element, "Url");
                }
                if (Element.Parent.Name == "Web")
                {
                    return new SPWeb(Element.Parent).ServerRelativeUrl.TrimEnd('/') + "/" + Name;
                }
                return new SPFolder(list, Element.Parent).ServerRelativeUrl + "/" + Name;
            }
        }

        /// <summary>Items and folders directly in this folder.</summary>
        public int ItemCount
        {
            get { return Element.Elements().Count(e => list == null ? e.Name == "Item" || e.Name == "Folder" : list.IsItem(e)); }
        }

        public SPFolderCollection SubFolders
        {
            get { return new SPFolderCollection(list, Element, Element.Elements("Folder").Select(e => new SPFolder(list, e))); }
        }

        public SPFileCollection Files
        {
            get { return new SPFileCollection(Element); }
        }
    }

    public partial class SPFolderCollection : SPElementCollection<SPFolder>
    {
        private readonly SPList list;
        private readonly XElement parent;

        internal SPFolderCollection(SPList list, XElement parent, IEnumerable<SPFolder> items)
            : base(items)
        {
            this.list = list;
            this.parent = parent;
        }

        public SPFolder this[string name]
        {
            get { return Items.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No folder " + name); }
        }

        /// <summary>A new folder of the leaf name of the URL; in a list it is an item at once.</summary>
        public SPFolder Add(string strUrl)
        {
            var element = new XElement("Folder", new XAttribute("Name", Content.Leaf(strUrl)));
            parent.Add(element);
            if (list != null)
            {
                list.AllItemElements();
            }
            return new SPFolder(list, element);
        }
    }

    /// <summary>A file: File element (Name) holding its text, or its bytes in Base64 when Encoding="base64".</summary>
    public partial class SPFile
    {
        internal readonly XElement Element;

        internal SPFile(XElement element)
        {
            Element = element;
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public bool Exists
        {
            get { return Element.Parent != null; }
        }

        /// <summary>
        /// The bytes: the text of a Content child, else the element's own text; Encoding="base64"
        /// on the one holding them marks Base64.
        /// </summary>
        public byte[] OpenBinary()
        {
            XElement content = Element.Element("Content");
            XElement holder = content ?? Element;
            string text = content != null ? content.Value : string.Concat(Element.Nodes().OfType<XText>().Select(t => t.Value));
            return FarmFile.Attr(holder, "Encoding") == "base64" ? Convert.FromBase64String(text) : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>Keeps the bytes as the element's text, or in a Content child when it has other children.</summary>
        public void SaveBinary(byte[] content)
        {
            Element.SetAttributeValue("Modified", DateTime.UtcNow.ToString("o"));
            string text = Encoding.UTF8.GetString(content);
            bool plain = Encoding.UTF8.GetBytes(text).SequenceEqual(content) && text.IndexOf('\0') < 0;
            Element.Nodes().OfType<XText>().Remove();
            XElement holder = Element.Element("Content");
            if (holder == null && Element.HasElements)
            {
                Element.AddFirst(holder = new XElement("Content"));
            }
            holder = holder ?? Element;
            if (holder == Element)
            {
                Element.AddFirst(new XText(plain ? text : Convert.ToBase64String(content)));
            }
            else
            {
                holder.Value = plain ? text : Convert.ToBase64String(content);
            }
            holder.SetAttributeValue("Encoding", plain ? null : "base64");
        }

        public void Update()
        {
        }
    }

    public partial class SPFileCollection : SPElementCollection<SPFile>
    {
        private readonly XElement folder;

        internal SPFileCollection(XElement folder)
            : base(folder.Elements("File").Select(e => new SPFile(e)))
        {
            this.folder = folder;
        }

        public SPFile this[string name]
        {
            get { return Items.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No file " + name); }
        }

        public SPFile Add(string name, byte[] content)
        {
            // An existing file with the same name is replaced without asking. SharePoint's
            // Add(url, bytes) refuses a name already in use and needs the overwrite overload to
            // replace it.
            folder.Elements("File").Where(f => FarmFile.Attr(f, "Name").Equals(name, StringComparison.OrdinalIgnoreCase)).Remove();
            var file = new SPFile(new XElement("File", new XAttribute("Name", name)));
            folder.Add(file.Element);
            file.SaveBinary(content);
            XElement list = folder.AncestorsAndSelf("List").FirstOrDefault();
            if (list != null)
            {
                new SPList(list).AllItemElements();
            }
            return file;
        }
    }

    /// <summary>
    /// A list item or folder: an Item or Folder element whose attributes are its field values by
    /// internal name. Values set on it are kept until Update, which runs the list's event
    /// receivers first.
    /// </summary>
    public partial class SPListItem
    {
        private readonly SPList list;
        internal XElement Element;
        private readonly XElement newParent;
        internal readonly Dictionary<string, string> Changes = new Dictionary<string, string>();

        internal SPListItem(SPList list, XElement element)
        {
            this.list = list;
            Element = element;
        }

        internal SPListItem(SPList list, XElement newElement, XElement parent)
        {
            this.list = list;
            Element = newElement;
            newParent = parent;
        }

        public int ID
        {
            get { return Element.Attribute("Id") == null ? 0 : int.Parse(FarmFile.Attr(Element, "Id"), CultureInfo.InvariantCulture); }
        }

        public string Title
        {
            get { return this["Title"] as string; }
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }

        public SPList ParentList
        {
            get { return list; }
        }

        public SPFieldCollection Fields
        {
            get { return list.Fields; }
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

        public SPFileSystemObjectType FileSystemObjectType
        {
            get { return Element.Name == "Folder" ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File; }
        }

        /// <summary>The workflows run on this item: Workflow elements (InstanceId, Completed).</summary>
        public SPWorkflowCollection Workflows
        {
            get { return new SPWorkflowCollection(Element.Elements("Workflow").Select(e => new SPWorkflow(e))); }
        }

        private string NameOf(Guid fieldId)
        {
            SPField field = list.Fields.FirstOrDefault(f => f.Id == fieldId);
            return field != null ? field.InternalName : SPBuiltInFieldId.NameOf(fieldId);
        }

        /// <summary>A field's value, null when the item has none, typed by the list's field.</summary>
        public object this[Guid fieldId]
        {
            get { return this[NameOf(fieldId) ?? fieldId.ToString()]; }
            set { this[NameOf(fieldId) ?? fieldId.ToString()] = value; }
        }

        /// <summary>
        /// A name that no field has is not refused: reading gives the attribute of that name or
        /// null, and setting stores it. SharePoint throws ArgumentException for a field the list
        /// lacks.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                SPField field = list.Fields.FirstOrDefault(f => f.InternalName == fieldName || f.Title == fieldName);
                string name = field != null ? field.InternalName : fieldName;
                string text;
                if (!Changes.TryGetValue(name, out text))
                {
                    if (name == "ID")
                    {
                        return ID;
                    }
                    XAttribute attribute = Element.Attribute(name);
                    text = attribute == null ? null : attribute.Value;
                }
                if (text == null)
                {
                    return null;
                }
                return field != null ? field.Parse(text) : text;
            }
            set
            {
                SPField field = list.Fields.FirstOrDefault(f => f.InternalName == fieldName || f.Title == fieldName);
                Changes[field != null ? field.InternalName : fieldName] = FarmFile.Text(value);
            }
        }

        internal string Stored(string name)
        {
            XAttribute attribute = Element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        public void Update()
        {
            bool adding = Element.Parent == null;
            if (!Events.Fire(this, adding ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating))
            {
                return;
            }
            if (adding)
            {
                // Only Id, Created and Modified are filled in, from local time; SharePoint also
                // stamps Author and Editor. The Id is the highest present plus one, so with items
                // 1, 2 and 3, deleting 3 makes the next new item 3 again, where SharePoint would
                // give 4.
                Element.SetAttributeValue("Id", list.NextId());
                Element.SetAttributeValue("Created", FarmFile.Text(DateTime.Now));
                newParent.Add(Element);
            }
            foreach (KeyValuePair<string, string> change in Changes)
            {
                Element.SetAttributeValue(change.Key, change.Value);
            }
            var changed = new List<string>(Changes.Keys);
            Changes.Clear();
            Element.SetAttributeValue("Modified", FarmFile.Text(DateTime.Now));
            Events.Fire(this, adding ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated);
            AlertMail.Raise(this, adding ? 1 : 2, changed);
        }

        public void Delete()
        {
            if (Events.Fire(this, SPEventReceiverType.ItemDeleting))
            {
                Element.Remove();
                Events.Fire(this, SPEventReceiverType.ItemDeleted);
            }
        }
    }

    public partial class SPListItemCollection : SPElementCollection<SPListItem>
    {
        private readonly SPList list;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items, SPListItemCollectionPosition position)
            : base(items)
        {
            this.list = list;
            ListItemCollectionPosition = position;
        }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        /// <summary>A new item in the list's root folder; it is stored by its Update.</summary>
        public SPListItem Add()
        {
            return Add(null, SPFileSystemObjectType.File, null);
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType type)
        {
            return Add(folderUrl, type, null);
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType type, string leafName)
        {
            var element = new XElement(type == SPFileSystemObjectType.Folder ? "Folder" : "Item");
            if (leafName != null)
            {
                element.SetAttributeValue("Name", leafName);
            }
            return new SPListItem(list, element, list.FolderByUrl(folderUrl));
        }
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

    /// <summary>
    /// Evaluates the Where part of a CAML query on an item: And, Or, Eq, Neq, Gt, Lt, Geq, Leq,
    /// Contains, BeginsWith, IsNull and IsNotNull, on FieldRef Name (or ID) and Value Type.
    /// </summary>
    internal static class Caml
    {
        internal static bool Matches(string query, SPListItem item)
        {
            if (string.IsNullOrEmpty(query) || query.Trim().Length == 0)
            {
                return true;
            }
            XElement root = XElement.Parse("<Query>" + query + "</Query>");
            XElement where = root.Name == "Where" ? root : root.Descendants("Where").FirstOrDefault();
            return where == null || !where.Elements().Any() || Test(where.Elements().First(), item);
        }

        private static bool Test(XElement condition, SPListItem item)
        {
            switch (condition.Name.LocalName)
            {
                case "And":
                    // And and Or take any number of children here: an empty And matches everything
                    // and an empty Or matches nothing. SharePoint's CAML requires exactly two,
                    // nested for more.
                    return condition.Elements().All(c => Test(c, item));
                case "Or":
                    return condition.Elements().Any(c => Test(c, item));
            }
            XElement fieldRef = condition.Element("FieldRef");
            string name = FarmFile.Attr(fieldRef, "Name");
            object actual = name.Length > 0 ? item[name] : item[new Guid(FarmFile.Attr(fieldRef, "ID"))];
            string text = actual is DateTime ? FarmFile.Text(actual) : actual is bool ? ((bool)actual ? "1" : "0") : actual == null ? null : Convert.ToString(actual, CultureInfo.InvariantCulture);
            XElement valueElement = condition.Element("Value");
            string value = valueElement == null ? null : valueElement.Value;
            string type = valueElement == null ? string.Empty : FarmFile.Attr(valueElement, "Type");
            switch (condition.Name.LocalName)
            {
                case "IsNull":
                    return string.IsNullOrEmpty(text);
                case "IsNotNull":
                    return !string.IsNullOrEmpty(text);
                case "Eq":
                    return text != null && Compare(text, value, type) == 0;
                case "Neq":
                    return text == null || Compare(text, value, type) != 0;
                case "Gt":
                    return text != null && Compare(text, value, type) > 0;
                case "Lt":
                    return text != null && Compare(text, value, type) < 0;
                case "Geq":
                    return text != null && Compare(text, value, type) >= 0;
                case "Leq":
                    return text != null && Compare(text, value, type) <= 0;
                case "Contains":
                    return text != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith":
                    return text != null && text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                // Only the operators above are known. In, Includes, DateRangesOverlap, Membership
                // and the rest throw SPException here, though SharePoint's CAML accepts them.
                default:
                    throw new SPException("Unsupported CAML element " + condition.Name.LocalName);
            }
        }

        private static int Compare(string actual, string value, string type)
        {
            double a, b;
            switch (type)
            {
                case "Integer":
                case "Number":
                case "Counter":
                case "Currency":
                case "int":
                    if (double.TryParse(actual, NumberStyles.Any, CultureInfo.InvariantCulture, out a) && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out b))
                    {
                        return a.CompareTo(b);
                    }
                    break;
                // Dates compare with their time of day. SharePoint compares only the date unless
                // the Value has IncludeTimeValue="TRUE", so two times on one day are equal there
                // but not here.
                case "DateTime":
                    DateTime x, y;
                    if (DateTime.TryParse(actual, CultureInfo.InvariantCulture, DateTimeStyles.None, out x) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out y))
                    {
                        return x.CompareTo(y);
                    }
                    break;
                case "Boolean":
                    return (actual == "1" || actual.Equals("true", StringComparison.OrdinalIgnoreCase)).CompareTo(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
            }
            return string.Compare(actual, value, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowHistoryEventType { None, WorkflowStarted, WorkflowCancelled, WorkflowError, WorkflowComment }

    /// <summary>A workflow association of a list: WorkflowAssociation element (Id, BaseId, Name).</summary>
    public class SPWorkflowAssociation
    {
        internal readonly XElement Element;

        internal SPWorkflowAssociation(XElement element)
        {
            Element = element;
        }

        public Guid Id
        {
            get { return FarmFile.Id(Element); }
        }

        public Guid BaseId
        {
            get { return new Guid(FarmFile.Attr(Element, "BaseId")); }
        }

        public string Name
        {
            get { return FarmFile.Attr(Element, "Name"); }
        }
    }

    public class SPWorkflowAssociationCollection : SPElementCollection<SPWorkflowAssociation>
    {
        internal SPWorkflowAssociationCollection(IEnumerable<SPWorkflowAssociation> items)
            : base(items)
        {
        }

        public SPWorkflowAssociation GetAssociationByBaseID(Guid baseId)
        {
            return Items.FirstOrDefault(a => a.BaseId == baseId);
        }
    }

    /// <summary>What a workflow is started with: where it runs and which instance it is.</summary>
    public class SPWorkflowActivationProperties
    {
        public string WebUrl { get; set; }

        public string ListUrl { get; set; }

        public int ItemId { get; set; }

        public string TemplateName { get; set; }

        public Guid WorkflowId { get; set; }
    }

    /// <summary>The services a SharePoint workflow may call on its host.</summary>
    public interface ISharePointService
    {
        void UpdateAllTasks(Guid workflowId, System.Collections.Hashtable properties);
    }

    /// <summary>
    /// A workflow run on an item: a Workflow element of the item (InstanceId, AssociationId,
    /// Completed).
    /// </summary>
    public class SPWorkflow
    {
        internal readonly XElement Element;

        internal SPWorkflow(XElement element)
        {
            Element = element;
        }

        /// <summary>The workflow of that instance id on an item of the web.</summary>
        public SPWorkflow(SPWeb web, Guid instanceId)
            : this(web.Element.Elements("List").Descendants("Workflow").FirstOrDefault(w => FarmFile.Attr(w, "InstanceId").Equals(instanceId.ToString(), StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No workflow " + instanceId))
        {
        }

        public SPWorkflowAssociation ParentAssociation
        {
            get
            {
                string id = FarmFile.Attr(Element, "AssociationId");
                XElement list = Element.Ancestors("List").First();
                return list.Elements("WorkflowAssociation").Where(a => FarmFile.Attr(a, "Id").Equals(id, StringComparison.OrdinalIgnoreCase)).Select(a => new SPWorkflowAssociation(a)).FirstOrDefault();
            }
        }

        public Guid InstanceId
        {
            get { return new Guid(FarmFile.Attr(Element, "InstanceId")); }
        }

        public bool IsCompleted
        {
            get { return FarmFile.Flag(Element, "Completed"); }
        }

        /// <summary>The modifications the workflow offers now: Modification elements.</summary>
        public SPElementCollection<XElement> Modifications
        {
            // The items are the raw Modification elements, not SharePoint's SPWorkflowModification
            // objects.
            get { return new SPElementCollection<XElement>(Element.Elements("Modification")); }
        }
    }

    public class SPWorkflowCollection : SPElementCollection<SPWorkflow>
    {
        internal SPWorkflowCollection(IEnumerable<SPWorkflow> items)
            : base(items)
        {
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// A list view web part: the request's list, its toolbar (the view selector template and the
    /// Actions menu items of the site's features) and the items in the default view's columns.
    /// </summary>
    public class ListViewWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public ListViewWebPart()
        {
            ViewType = ViewType.Html;
        }

        public string ListName
        {
            get { return SPContext.Current.List.ID.ToString("B").ToUpperInvariant(); }
        }

        public ViewType ViewType { get; set; }

        /// <summary>
        /// Stored only; rendering always shows the request's list from its default view, whereas
        /// SharePoint renders the view this XML describes.
        /// </summary>
        public string ListViewXml { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Add(new Microsoft.SharePoint.WebControls.TemplateBasedControl { TemplateName = "ViewSelector" });
            SPSite site = SPContext.Current.Site;
            foreach (SPFeature feature in site.Features)
            {
                foreach (XElement action in feature.Definition.Element.Elements("CustomAction").Where(a => FarmFile.Attr(a, "GroupId") == "ActionsMenu"))
                {
                    Controls.Add((System.Web.UI.Control)Activator.CreateInstance(Type.GetType(FarmFile.Attr(action, "ControlClass") + ", " + FarmFile.Attr(action, "ControlAssembly"), true)));
                }
            }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            RenderContents(writer);
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            RenderChildren(writer);
            SPList list = SPContext.Current.List;
            string[] columns = list.DefaultView.ViewFields.Any() ? list.DefaultView.ViewFields.ToArray() : list.Fields.Where(f => !f.Hidden).Select(f => f.InternalName).ToArray();
            writer.Write("<table class=\"ms-listviewtable\"><tr>" + string.Concat(columns.Select(c => "<th>" + System.Web.HttpUtility.HtmlEncode(list.Fields.GetFieldByInternalName(c).Title) + "</th>")) + "</tr>");
            foreach (SPListItem item in list.Items)
            {
                writer.Write("<tr>" + string.Concat(columns.Select(c => "<td>" + System.Web.HttpUtility.HtmlEncode(FarmFile.Text(item[c])) + "</td>")) + "</tr>");
            }
            writer.Write("</table>");
        }
    }
}

namespace Microsoft.SharePoint.Security
{
    /// <summary>
    /// It declares no properties and has no effect. SharePoint's version is a code access security
    /// attribute with properties such as ObjectModel.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : Attribute
    {
    }
}
