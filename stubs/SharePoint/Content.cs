// Stand-in for SharePoint's Microsoft.SharePoint, continued: libraries and their files (check-out,
// versions, publishing), moderation, attachments, recycling, views, content type parents, site
// groups and users, role assignments on webs, lists and items, and web-part page batches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Imitates part of SharePoint's object model over an XML document of the farm, in which lists,
    /// items, files, folders, versions, users, groups and role assignments are elements and
    /// attributes. Getters and setters read and change those elements directly, so a change takes
    /// effect at once, and several Update and Close methods here do nothing.
    /// </summary>
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1 }

    public enum SPModerationStatusType { Approved = 0, Denied = 1, Pending = 2, Draft = 3, Scheduled = 4 }

    public enum SPFileLevel { Published = 1, Draft = 2, Checkout = 255 }

    public enum SPTemplateFileType { StandardPage = 0, WikiPage = 1, FormPage = 2 }

    /// <summary>
    /// Ids of the built-in content types; a content type's id starts with its parent's, so each id
    /// below starts with Item's.
    /// </summary>
    public static class SPBuiltInContentTypeId
    {
        public static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
        public static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
        public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
        public static readonly SPContentTypeId BasicPage = new SPContentTypeId("0x010109");
        public static readonly SPContentTypeId WebPartPage = new SPContentTypeId("0x01010901");
        public static readonly SPContentTypeId WikiDocument = new SPContentTypeId("0x010108");
    }

    public partial class SPContentTypeId
    {
        public bool Equals(SPContentTypeId other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SPContentTypeId);
        }

        public override int GetHashCode()
        {
            return Value.ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(SPContentTypeId left, SPContentTypeId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(SPContentTypeId left, SPContentTypeId right)
        {
            return !(left == right);
        }

        /// <summary>The parent's id: without the last two digits, or without "00" and a Guid.</summary>
        internal SPContentTypeId ParentId
        {
            get
            {
                if (Value.Length <= 4)
                {
                    return null;
                }
                int cut = Value.Length >= 38 && Value.Substring(Value.Length - 34, 2) == "00" ? 34 : 2;
                return new SPContentTypeId(Value.Substring(0, Value.Length - cut));
            }
        }
    }

    public partial class SPContentType
    {
        /// <summary>The parent content type: the list's own of that id, else the built-in one.</summary>
        public SPContentType Parent
        {
            get
            {
                SPContentTypeId parent = Id.ParentId;
                if (parent == null)
                {
                    return null;
                }
                XElement own = list == null ? null : list.Element.Elements("ContentType").FirstOrDefault(c => new SPContentTypeId(FarmFile.Attr(c, "Id")) == parent);
                return new SPContentType(list, own ?? new XElement("ContentType", new XAttribute("Id", parent.Value)));
            }
        }

        public string DocumentTemplateUrl
        {
            get { return FarmFile.Attr(Element, "DocumentTemplateUrl"); }
        }
    }

    public class SPFormDigestSettings
    {
        public bool Enabled { get; set; }
    }

    public class SPFieldUrlValue
    {
        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Url + ", " + Description;
        }
    }

    /// <summary>A list's default view: the fields it shows, kept as ViewField elements of the list.</summary>
    public class SPView
    {
        private readonly XElement list;

        internal SPView(XElement list)
        {
            this.list = list;
            ViewFields = new SPViewFieldCollection(list);
        }

        public SPViewFieldCollection ViewFields { get; private set; }

        /// <summary>The view's CAML query (the list's ViewQuery element).</summary>
        public string Query
        {
            get { XElement query = list.Element("ViewQuery"); return query == null ? string.Empty : string.Concat(query.Nodes()); }
            set { list.Elements("ViewQuery").Remove(); list.Add(XElement.Parse("<ViewQuery>" + value + "</ViewQuery>")); }
        }

        /// <summary>HTML, GRID, CALENDAR, GANTT or CHART (attribute ViewType of the list).</summary>
        public string Type
        {
            get { return FarmFile.Attr(list, "ViewType").Length == 0 ? "HTML" : FarmFile.Attr(list, "ViewType"); }
        }

        /// <summary>
        /// Does nothing in this stub, because changes to ViewFields and Query are written to the
        /// list element as soon as they are made; in SharePoint those view changes are saved only
        /// when Update is called.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPViewFieldCollection : IEnumerable<string>
    {
        private readonly XElement list;

        internal SPViewFieldCollection(XElement list)
        {
            this.list = list;
        }

        public void Add(string internalName)
        {
            list.Add(new XElement("ViewField", new XAttribute("Name", internalName)));
        }

        public void Add(SPField field)
        {
            Add(field.InternalName);
        }

        public void Delete(string internalName)
        {
            list.Elements("ViewField").Where(v => FarmFile.Attr(v, "Name") == internalName).Remove();
        }

        public IEnumerator<string> GetEnumerator()
        {
            return list.Elements("ViewField").Select(v => FarmFile.Attr(v, "Name")).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class SPList
    {
        public SPBaseType BaseType
        {
            get { return BaseTemplate == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; }
        }

        public bool EnableModeration
        {
            get { return FarmFile.Flag(Element, "EnableModeration"); }
            set { Element.SetAttributeValue("EnableModeration", value ? "true" : "false"); }
        }

        public bool AllowContentTypes
        {
            get { return Element.Attribute("AllowContentTypes") == null || FarmFile.Flag(Element, "AllowContentTypes"); }
        }

        public bool ContentTypesEnabled
        {
            get { return FarmFile.Flag(Element, "ContentTypesEnabled"); }
        }

        public SPView DefaultView
        {
            get { return new SPView(Element); }
        }

        public bool IsContentTypeAllowed(SPContentType contentType)
        {
            return IsContentTypeAllowed(contentType.Id);
        }

        public bool IsContentTypeAllowed(SPContentTypeId contentTypeId)
        {
            return ContentTypes.Any(c => c.Id == contentTypeId);
        }
    }

    public partial class SPFieldCollection
    {
        /// <summary>A new field, added to the list by Add.</summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            return new SPField(new XElement("Field", new XAttribute("Name", displayName.Replace(" ", "_x0020_")), new XAttribute("Title", displayName), new XAttribute("Type", typeName)));
        }

        public string Add(SPField field)
        {
            list.Element.Add(field.Element);
            return field.InternalName;
        }
    }

    public partial class SPField
    {
        public bool ShowInNewForm
        {
            get { return !FarmFile.Flag(Element, "HideInNewForm"); }
            set { Element.SetAttributeValue("HideInNewForm", value ? null : "true"); }
        }

        public bool ShowInEditForm
        {
            get { return !FarmFile.Flag(Element, "HideInEditForm"); }
            set { Element.SetAttributeValue("HideInEditForm", value ? null : "true"); }
        }

        public bool ShowInDisplayForm
        {
            get { return !FarmFile.Flag(Element, "HideInDisplayForm"); }
            set { Element.SetAttributeValue("HideInDisplayForm", value ? null : "true"); }
        }

        /// <summary>
        /// Does nothing in this stub, because the ShowIn setters change the field element at once;
        /// in SharePoint, changes to a field's properties are saved only by Update.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPModerationInformation
    {
        private readonly XElement item;

        internal SPModerationInformation(XElement item)
        {
            this.item = item;
        }

        public SPModerationStatusType Status
        {
            get { return item.Attribute("ModerationStatus") == null ? SPModerationStatusType.Approved : (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), FarmFile.Attr(item, "ModerationStatus")); }
            set { item.SetAttributeValue("ModerationStatus", value); }
        }
    }

    /// <summary>An item's attachments: Attachment elements holding their bytes.</summary>
    public class SPAttachmentCollection : IEnumerable<string>
    {
        private readonly SPListItem item;

        internal SPAttachmentCollection(SPListItem item)
        {
            this.item = item;
        }

        public int Count
        {
            get { return item.Element.Elements("Attachment").Count(); }
        }

        public string UrlPrefix
        {
            get { return item.ParentList.RootFolder.ServerRelativeUrl + "/Attachments/" + item.ID + "/"; }
        }

        public void Add(string leafName, byte[] data)
        {
            var attachment = new XElement("Attachment", new XAttribute("Name", leafName));
            item.Element.Add(attachment);
            new SPFile(attachment).SaveBinary(data);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return item.Element.Elements("Attachment").Select(a => FarmFile.Attr(a, "Name")).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A version of an item: its field values when the version was made.</summary>
    public class SPListItemVersion
    {
        private readonly SPListItem item;
        private readonly XElement version;

        internal SPListItemVersion(SPListItem item, XElement version)
        {
            this.item = item;
            this.version = version;
        }

        public string VersionLabel
        {
            get { return FarmFile.Attr(version, "Label"); }
        }

        public object this[string fieldName]
        {
            get
            {
                SPField field = item.ParentList.Fields.FirstOrDefault(f => f.InternalName == fieldName || f.Title == fieldName);
                string name = field != null ? field.InternalName : fieldName;
                XAttribute value = version.Attribute(name);
                return value == null ? null : field != null ? field.Parse(value.Value) : value.Value;
            }
        }
    }

    /// <summary>Versions newest first; an item never updated has its current values as its only version.</summary>
    public class SPListItemVersionCollection : SPElementCollection<SPListItemVersion>
    {
        internal SPListItemVersionCollection(IEnumerable<SPListItemVersion> items)
            : base(items)
        {
        }
    }

    public partial class SPListItem
    {
        public SPFile File
        {
            get { return Element.Name == "File" ? new SPFile(Element) : null; }
        }

        public SPModerationInformation ModerationInformation
        {
            get { return list.EnableModeration ? new SPModerationInformation(Element) : null; }
        }

        public SPAttachmentCollection Attachments
        {
            get { return new SPAttachmentCollection(this); }
        }

        public SPListItemVersionCollection Versions
        {
            get
            {
                var versions = Element.Elements("Version").Reverse().Select(v => new SPListItemVersion(this, v)).ToList();
                versions.Insert(0, new SPListItemVersion(this, Element));
                return new SPListItemVersionCollection(versions);
            }
        }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get { return new SPRoleAssignmentCollection(Element); }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            Permissions.Break(Element, copyRoleAssignments);
        }

        /// <summary>Saves the values as the current version, without making a new one.</summary>
        public void UpdateOverwriteVersion()
        {
            Update();
        }

        /// <summary>Saves the values without touching Modified.</summary>
        public void SystemUpdate(bool incrementListItemVersion)
        {
            // The incrementListItemVersion argument is ignored in this stub; in SharePoint it
            // chooses whether the save makes a new item version.
            string modified = Stored("Modified");
            Update();
            Element.SetAttributeValue("Modified", modified);
        }

        /// <summary>Moves the item to its site's recycle bin.</summary>
        public Guid Recycle()
        {
            return Content.Recycle(Element);
        }
    }

    internal static class Content
    {
        internal static Guid Recycle(XElement element)
        {
            XElement site = element.Ancestors("Site").First();
            XElement bin = site.Element("RecycleBin");
            if (bin == null)
            {
                site.Add(bin = new XElement("RecycleBin"));
            }
            element.Remove();
            var id = Guid.NewGuid();
            bin.Add(new XElement("Recycled", new XAttribute("Id", id), element));
            return id;
        }

        /// <summary>The leaf name of a URL.</summary>
        internal static string Leaf(string url)
        {
            return url.TrimEnd('/').Split('/').Last();
        }
    }

    public class SPFileVersion
    {
        private readonly XElement version;

        internal SPFileVersion(XElement version)
        {
            this.version = version;
        }

        /// <summary>The version's URL: _vti_history/ID/name, ID being major × 512 + minor.</summary>
        public string Url
        {
            get
            {
                string[] label = FarmFile.Attr(version, "Label").Split('.');
                return "_vti_history/" + (int.Parse(label[0]) * 512 + int.Parse(label[1])) + "/" + FarmFile.Attr(version.Parent, "Name");
            }
        }

        public string CheckInComment
        {
            get { return FarmFile.Attr(version, "Comment"); }
        }

        public byte[] OpenBinary()
        {
            return new SPFile(version).OpenBinary();
        }
    }

    public class SPFileVersionCollection : SPElementCollection<SPFileVersion>
    {
        internal SPFileVersionCollection(IEnumerable<SPFileVersion> items)
            : base(items)
        {
        }
    }

    public partial class SPFile
    {
        public enum SPCheckOutStatus { None, ShortTerm, LongTerm }

        private SPList List
        {
            get { return new SPList(Element.Ancestors("List").First()); }
        }

        /// <summary>The file's URL relative to its web.</summary>
        public string Url
        {
            get { return new SPFolder(List, Element.Parent).Url + "/" + Name; }
        }

        public SPListItem Item
        {
            get { return new SPListItem(List, Element); }
        }

        public SPCheckOutStatus CheckOutStatus
        {
            get { return Element.Attribute("CheckOut") == null ? SPCheckOutStatus.None : (SPCheckOutStatus)Enum.Parse(typeof(SPCheckOutStatus), FarmFile.Attr(Element, "CheckOut")); }
        }

        public SPFileLevel Level
        {
            get { return CheckOutStatus != SPCheckOutStatus.None ? SPFileLevel.Checkout : Element.Attribute("Level") == null ? SPFileLevel.Published : (SPFileLevel)Enum.Parse(typeof(SPFileLevel), FarmFile.Attr(Element, "Level")); }
        }

        public SPFileVersionCollection Versions
        {
            get { return new SPFileVersionCollection(Element.Elements("Version").Select(v => new SPFileVersion(v))); }
        }

        public void CheckOut()
        {
            if (CheckOutStatus != SPCheckOutStatus.None)
            {
                throw new SPException("The file " + Name + " is checked out.");
            }
            Element.SetAttributeValue("CheckOut", SPCheckOutStatus.LongTerm);
            Element.SetAttributeValue("CheckedOutBy", FarmFile.CurrentLogin);
        }

        public void UndoCheckOut()
        {
            Element.SetAttributeValue("CheckOut", null);
            Element.SetAttributeValue("CheckedOutBy", null);
        }

        /// <summary>Checks the file in as a new published version, keeping the comment.</summary>
        public void CheckIn(string comment)
        {
            if (CheckOutStatus == SPCheckOutStatus.None)
            {
                throw new SPException("The file " + Name + " is not checked out.");
            }
            UndoCheckOut();
            Publish(comment);
        }

        /// <summary>Makes the current content a published version.</summary>
        public void Publish(string comment)
        {
            var version = new XElement("Version", new XAttribute("Label", (Element.Elements("Version").Count() + 1) + ".0"), new XAttribute("Comment", comment ?? string.Empty));
            Element.Add(version);
            new SPFile(version).SaveBinary(OpenBinary());
            Element.SetAttributeValue("Level", SPFileLevel.Published);
        }

        /// <summary>
        /// This stub only renames the file in its current folder, since any folder path in newUrl
        /// is dropped; SharePoint's MoveTo can also move the file into another folder.
        /// </summary>
        public void MoveTo(string newUrl, bool overwrite)
        {
            string name = Content.Leaf(newUrl);
            if (!overwrite && Element.Parent.Elements("File").Any(f => f != Element && FarmFile.Attr(f, "Name") == name))
            {
                throw new SPException("A file named " + name + " already exists.");
            }
            Element.SetAttributeValue("Name", name);
        }

        public void Delete()
        {
            Element.Remove();
        }

        public Guid Recycle()
        {
            return Content.Recycle(Element);
        }
    }

    public partial class SPFileCollection
    {
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            string name = Content.Leaf(urlOfFile);
            if (!overwrite && Items.Any(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SPException("A file named " + name + " already exists.");
            }
            return Add(name, file);
        }

        /// <summary>A new page from the template of its kind.</summary>
        public SPFile Add(string urlOfFile, SPTemplateFileType templateFileType)
        {
            string name = Content.Leaf(urlOfFile);
            // The new page holds only a short placeholder that names the template kind, not the
            // content of SharePoint's real page template.
            return Add(name, System.Text.Encoding.UTF8.GetBytes("<%@ Page %><!-- " + templateFileType + " -->"));
        }
    }

    public partial class SPFolder
    {
        /// <summary>The folder's URL relative to its web.</summary>
        public string Url
        {
            get
            {
                string web = (list != null ? list.ParentWeb : new SPWeb(Element.Ancestors("Web").First())).ServerRelativeUrl.TrimEnd('/');
                return ServerRelativeUrl.Substring(web.Length).TrimStart('/');
            }
        }

        public SPListItem Item
        {
            get { return list == null || Element.Name == "List" ? null : new SPListItem(list, Element); }
        }

        public void Update()
        {
        }

        public Guid Recycle()
        {
            return Content.Recycle(Element);
        }

        /// <summary>
        /// This stub only renames the folder where it is, since any folder path in newUrl is
        /// dropped; in SharePoint, MoveTo can move the folder elsewhere.
        /// </summary>
        public void MoveTo(string newUrl)
        {
            Element.SetAttributeValue("Name", Content.Leaf(newUrl));
        }

        /// <summary>Copies the folder with what it holds to a folder of that URL in the same list.</summary>
        public void CopyTo(string strNewUrl)
        {
            var copy = new XElement(Element);
            foreach (XElement element in copy.DescendantsAndSelf().Where(e => e.Attribute("Id") != null && list.IsItem(e)))
            {
                element.SetAttributeValue("Id", null);
            }
            copy.SetAttributeValue("Name", Content.Leaf(strNewUrl));
            Element.Parent.Add(copy);
            list.AllItemElements();
        }
    }

    public partial class SPFolderCollection
    {
        public void Delete(string strUrl)
        {
            string name = Content.Leaf(strUrl);
            parent.Elements("Folder").Where(f => FarmFile.Attr(f, "Name").Equals(name, StringComparison.OrdinalIgnoreCase)).Remove();
        }
    }

    public partial class SPGroup
    {
        public SPUserCollection Users
        {
            get
            {
                XElement site = Element.Parent;
                var logins = new HashSet<string>(Element.Elements("Member").Select(m => FarmFile.Attr(m, "Login")), StringComparer.OrdinalIgnoreCase);
                return new SPUserCollection(site.Elements("User").Where(u => logins.Contains(FarmFile.Attr(u, "LoginName"))).Select(u => new SPUser(u)), Element);
            }
        }

        public void Update()
        {
        }
    }

    public partial class SPGroupCollection
    {
        internal XElement Site;

        /// <summary>The group of that name; null when there is none.</summary>
        internal SPGroup Find(string name)
        {
            return Items.FirstOrDefault(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public SPGroup this[string name]
        {
            get { return Find(name) ?? throw new SPException("Group cannot be found."); }
        }

        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (Find(name) != null)
            {
                throw new SPException("The specified name is already in use.");
            }
            var group = new XElement("Group", new XAttribute("Name", name));
            if (defaultUser != null)
            {
                group.Add(new XElement("Member", new XAttribute("Login", defaultUser.LoginName)));
            }
            Site.Add(group);
        }
    }

    public partial class SPUserCollection
    {
        private readonly XElement group;

        internal SPUserCollection(IEnumerable<SPUser> items, XElement group)
            : this(items)
        {
            this.group = group;
        }

        internal XElement Site;

        /// <summary>The user of that login; null when there is none.</summary>
        internal SPUser Find(string loginName)
        {
            return Items.FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));
        }

        public SPUser this[string loginName]
        {
            get { return Find(loginName) ?? throw new SPException("User cannot be found."); }
        }

        /// <summary>Adds the user to the site, or, for a group's users, makes a site user a member.</summary>
        public void Add(string loginName, string email, string name, string notes)
        {
            if (group != null)
            {
                if (!group.Elements("Member").Any(m => FarmFile.Attr(m, "Login").Equals(loginName, StringComparison.OrdinalIgnoreCase)))
                {
                    group.Add(new XElement("Member", new XAttribute("Login", loginName)));
                }
                return;
            }
            if (Find(loginName) != null)
            {
                return;
            }
            int id = Site.Elements("User").Select(u => int.Parse(FarmFile.Attr(u, "Id"))).DefaultIfEmpty(0).Max() + 1;
            Site.Add(new XElement("User", new XAttribute("Id", id), new XAttribute("LoginName", loginName), new XAttribute("Name", name ?? loginName), new XAttribute("Email", email ?? string.Empty), new XAttribute("Notes", notes ?? string.Empty)));
        }
    }

    public partial class SPUser
    {
        public string Notes
        {
            get { return FarmFile.Attr(Element, "Notes"); }
        }
    }

    public partial class SPRoleDefinitionCollection
    {
        /// <summary>A role by its name: a role type's name, or Full Control, Design, Edit, Contribute, Read.</summary>
        public SPRoleDefinition this[string name]
        {
            get
            {
                switch (name)
                {
                    case "Full Control":
                        return GetByType(SPRoleType.Administrator);
                    case "Design":
                        return GetByType(SPRoleType.WebDesigner);
                    case "Edit":
                        return GetByType(SPRoleType.Editor);
                    case "Contribute":
                        return GetByType(SPRoleType.Contributor);
                    case "Read":
                        return GetByType(SPRoleType.Reader);
                }
                SPRoleType type;
                if (Enum.TryParse(name, out type))
                {
                    return GetByType(type);
                }
                throw new SPException("Cannot find a role definition named " + name);
            }
        }
    }

    public partial class SPRoleAssignmentCollection
    {
        public int Count
        {
            get { return scope.Elements("RoleAssignment").Count(); }
        }

        public void Remove(int index)
        {
            scope.Elements("RoleAssignment").ElementAt(index).Remove();
        }
    }

    public partial class SPSite
    {
        public SPUser Owner
        {
            get { return RootWeb.SiteAdministrators.FirstOrDefault(); }
        }

        /// <summary>
        /// Does nothing in this stub; in SharePoint, Close releases the resources that the site
        /// object holds.
        /// </summary>
        public void Close()
        {
        }
    }

    public partial class SPWeb
    {
        public SPWeb ParentWeb
        {
            get { return Element.Parent.Name == "Web" ? new SPWeb(Element.Parent) : null; }
        }

        public SPGroupCollection SiteGroups
        {
            get { return new SPGroupCollection(Site.Element.Elements("Group").Select(g => new SPGroup(g))) { Site = Site.Element }; }
        }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get { return new SPRoleAssignmentCollection(Element); }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            Permissions.Break(Element, copyRoleAssignments);
        }

        /// <summary>The site user of that login, added from the farm's directory (Account elements) when new.</summary>
        public SPUser EnsureUser(string logonName)
        {
            SPUser user = SiteUsers.Find(logonName);
            if (user != null)
            {
                return user;
            }
            XElement account = FarmFile.Account(logonName);
            if (account == null)
            {
                throw new SPException("The user does not exist or is not unique.");
            }
            SPUserCollection users = SiteUsers;
            users.Site = Site.Element;
            users.Add(FarmFile.Attr(account, "Login"), FarmFile.Attr(account, "Email"), FarmFile.Attr(account, "Name"), string.Empty);
            return SiteUsers[logonName];
        }

        /// <summary>The file at a URL relative to the web or the server: a list's file or attachment; one that does not exist when none is there.</summary>
        public SPFile GetFile(string strUrl)
        {
            string url = strUrl.StartsWith("/", StringComparison.Ordinal) ? strUrl : ServerRelativeUrl.TrimEnd('/') + "/" + strUrl;
            foreach (SPList list in Lists)
            {
                foreach (XElement element in list.Element.Descendants().Where(e => e.Name == "File" || e.Name == "Attachment"))
                {
                    string path = element.Name == "Attachment"
                        ? new SPListItem(list, element.Parent).Attachments.UrlPrefix + FarmFile.Attr(element, "Name")
                        : new SPFolder(list, element.Parent).ServerRelativeUrl + "/" + FarmFile.Attr(element, "Name");
                    if (path.Equals(url, StringComparison.OrdinalIgnoreCase))
                    {
                        return new SPFile(element);
                    }
                }
            }
            return new SPFile(new XElement("File", new XAttribute("Name", url.Substring(url.LastIndexOf('/') + 1))));
        }

        /// <summary>Runs a batch of methods; NewWebPage adds a web part page named by Title to the list.</summary>
        public string ProcessBatchData(string strBatchData)
        {
            XElement batch = XElement.Parse(strBatchData);
            var results = new XElement("Results");
            foreach (XElement method in batch.Elements("Method"))
            {
                Func<string, string> var = name => (string)method.Elements("SetVar").FirstOrDefault(v => (string)v.Attribute("Name") == name);
                // NewWebPage is the only command handled here, and every other command gets result
                // code -1; SharePoint's batch processing supports many more commands.
                if (var("Cmd") == "NewWebPage")
                {
                    SPList list = Lists[new Guid(method.Element("SetList").Value)];
                    list.RootFolder.Files.Add(var("Title") + ".aspx", System.Text.Encoding.UTF8.GetBytes("<%@ Page %><!-- WebPartPage " + var("WebPartPageTemplate") + " -->"), var("Overwrite") == "true");
                    results.Add(new XElement("Result", new XAttribute("Code", 0)));
                }
                else
                {
                    results.Add(new XElement("Result", new XAttribute("Code", -1)));
                }
            }
            return results.ToString();
        }

        public void Update()
        {
        }

        public void Close()
        {
        }
    }

    internal static partial class Permissions
    {
        internal static void Break(XElement scope, bool copyRoleAssignments)
        {
            if (FarmFile.Flag(scope, "UniqueRoleAssignments"))
            {
                return;
            }
            XElement holder = Holder(scope.Parent);
            scope.SetAttributeValue("UniqueRoleAssignments", "true");
            if (copyRoleAssignments && holder != null)
            {
                scope.Add(holder.Elements("RoleAssignment").Select(a => new XElement(a)));
            }
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public partial class SPWebApplication
    {
        public Microsoft.SharePoint.SPFormDigestSettings FormDigestSettings
        {
            // Each call gives a new settings object with Enabled false, so a value set on it is
            // not kept; in SharePoint this returns the web application's own stored settings.
            get { return new Microsoft.SharePoint.SPFormDigestSettings(); }
        }
    }

    public partial class SPFarm
    {
        public Version BuildVersion
        {
            // A fixed build number, whereas SharePoint reports the build that is installed on the
            // farm.
            get { return new Version(14, 0, 0, 0); }
        }
    }
}

namespace Microsoft.SharePoint
{
    public enum SPOpenBinaryOptions { None, SkipVirusScan, Unprotected }

    public partial class SPSite
    {
        public SPWeb OpenWeb(Guid id)
        {
            return AllWebs[id];
        }
    }

    public partial class SPFieldCollection
    {
        /// <summary>The field of that internal or display name.</summary>
        public SPField GetField(string strName)
        {
            return this.FirstOrDefault(f => f.InternalName == strName) ?? this.FirstOrDefault(f => f.Title == strName) ?? throw new ArgumentException("No field " + strName);
        }
    }

    public partial class SPWeb
    {
        public SPGroupCollection Groups
        {
            // Gives every group in the site collection here; in SharePoint, Groups holds only the
            // groups that have permissions on this web, while SiteGroups holds them all.
            get { return SiteGroups; }
        }

        public SPRegionalSettings RegionalSettings
        {
            get { return new SPRegionalSettings { LocaleId = (uint)Locale.LCID }; }
        }

        /// <summary>The folder at a server-relative URL: a list's root folder or one of its folders.</summary>
        public SPFolder GetFolder(string strUrl)
        {
            foreach (SPList list in Lists)
            {
                if (list.RootFolder.ServerRelativeUrl.Equals(strUrl, StringComparison.OrdinalIgnoreCase))
                {
                    return list.RootFolder;
                }
                XElement folder = list.Element.Descendants("Folder").FirstOrDefault(f => new SPFolder(list, f).ServerRelativeUrl.Equals(strUrl, StringComparison.OrdinalIgnoreCase));
                if (folder != null)
                {
                    return new SPFolder(list, folder);
                }
            }
            // This stub throws when no folder matches; SharePoint's GetFolder instead gives a
            // folder object whose Exists is false.
            throw new System.IO.DirectoryNotFoundException("No folder at " + strUrl);
        }
    }

    public class SPRegionalSettings
    {
        public uint LocaleId { get; internal set; }
    }

    public partial class SPSite
    {
        /// <summary>The features activated on the site collection.</summary>
        public Microsoft.SharePoint.Administration.SPFeatureCollection Features
        {
            get { return new Microsoft.SharePoint.Administration.SPFeatureCollection(Element); }
        }
    }

    public partial class SPList
    {
        public SPBasePermissions AnonymousPermMask64
        {
            // Always the empty mask in this stub, whereas SharePoint returns the permissions
            // actually granted to anonymous users on the list.
            get { return SPBasePermissions.EmptyMask; }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            return DoesUserHavePermissions(ParentWeb.CurrentUser, permissions);
        }
    }

    public partial class SPListItem
    {
        /// <summary>The item's content type (attribute ContentTypeId), else the list's first one.</summary>
        public SPContentType ContentType
        {
            get
            {
                string id = FarmFile.Attr(Element, "ContentTypeId");
                return id.Length > 0 ? ParentList.ContentTypes[new SPContentTypeId(id)] : ParentList.ContentTypes.FirstOrDefault();
            }
        }
    }

    public partial class SPContentTypeId
    {
        public bool IsChildOf(SPContentTypeId id)
        {
            return Value.StartsWith(id.Value, StringComparison.OrdinalIgnoreCase);
        }
    }

    public partial class SPContentType
    {
        public SPList ParentList
        {
            get { return list; }
        }

        /// <summary>The links to the content type's fields, in order.</summary>
        public IEnumerable<SPFieldLink> FieldLinks
        {
            get { return Fields.Select(f => new SPFieldLink { Id = f.Id, Name = f.InternalName }).ToList(); }
        }
    }

    public class SPFieldLink
    {
        public Guid Id { get; internal set; }

        public string Name { get; internal set; }
    }

    public partial class SPFile
    {
        /// <summary>When the file was last saved (attribute Modified).</summary>
        public DateTime TimeLastModified
        {
            get { string modified = FarmFile.Attr(Element, "Modified"); return modified.Length == 0 ? DateTime.MinValue : DateTime.Parse(modified, null, System.Globalization.DateTimeStyles.RoundtripKind); }
        }

        public System.IO.Stream OpenBinaryStream()
        {
            return new System.IO.MemoryStream(OpenBinary());
        }

        public System.IO.Stream OpenBinaryStream(SPOpenBinaryOptions options)
        {
            // The options argument is ignored here, so the stream is the same as from
            // OpenBinaryStream with no options.
            return OpenBinaryStream();
        }
    }

    public partial class SPFileCollection
    {
        /// <summary>A file of the whole stream's content.</summary>
        public SPFile Add(string urlOfFile, System.IO.Stream file, bool overwrite)
        {
            var bytes = new System.IO.MemoryStream();
            if (file.CanSeek)
            {
                file.Position = 0;
            }
            file.CopyTo(bytes);
            return Add(urlOfFile, bytes.ToArray(), overwrite);
        }
    }

    public partial class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        /// <summary>The assignments in force: the scope's own, else those it inherits; one per member.</summary>
        public IEnumerator<SPRoleAssignment> GetEnumerator()
        {
            XElement holder = Permissions.Holder(scope);
            var web = new SPWeb(scope.AncestorsAndSelf("Web").First());
            var assignments = new List<SPRoleAssignment>();
            foreach (string member in holder == null ? new string[0] : holder.Elements("RoleAssignment").Select(a => FarmFile.Attr(a, "Member")).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                SPPrincipal principal = web.SiteUsers.Find(member)
                    ?? (SPPrincipal)web.SiteGroups.Find(member);
                if (principal != null)
                {
                    assignments.Add(new SPRoleAssignment(principal));
                }
            }
            return assignments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class SPUser
    {
        /// <summary>The security id of the user's account (attribute Sid of the user, else of the farm account).</summary>
        public string Sid
        {
            get
            {
                XElement account = FarmFile.Account(LoginName);
                return Element.Attribute("Sid") != null ? FarmFile.Attr(Element, "Sid") : account == null ? string.Empty : FarmFile.Attr(account, "Sid");
            }
        }

        public SPWeb ParentWeb
        {
            get { return new SPWeb(Element.Parent.Element("Web")); }
        }
    }

    public static partial class SPEncode
    {
        public static string UrlEncode(string value)
        {
            return HttpUtility.UrlEncode(value);
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags { Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, DoNotEncodeUrl = 16, Static = 32 }

    public static class SPHttpUtility
    {
        public static string NoEncode(string value)
        {
            return value;
        }

        public static string UrlPathEncode(string value, bool allowHashParameter)
        {
            // The allowHashParameter argument is ignored in this stub, so a '#' in the value is
            // handled only as HttpUtility.UrlPathEncode handles it.
            return HttpUtility.UrlPathEncode(value);
        }

        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }

    public static partial class SPUtility
    {
        /// <summary>Redirects to the Source parameter (UseSource), to a page of _layouts, or to the URL itself.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            string source = context.Request.QueryString["Source"];
            string target = (flags & SPRedirectFlags.UseSource) != 0 && !string.IsNullOrEmpty(source) ? source
                : (flags & SPRedirectFlags.RelativeToLayoutsPage) != 0 || !url.Contains("/") ? SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/_layouts/" + url : url;
            context.Response.Redirect(target, true);
            return true;
        }

        /// <summary>Ends the request with the message in place of the page, as the farm's error page does.</summary>
        public static void TransferToErrorPage(string message)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.Write(HttpUtility.HtmlEncode(message));
            response.End();
        }
    }
}
