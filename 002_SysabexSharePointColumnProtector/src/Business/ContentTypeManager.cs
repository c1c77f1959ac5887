/*
 * Keeps per-list column protection settings as an XML-serialized ContentTypeConfiguration file in
 * the list's data folder. That folder is "Forms" for document libraries and the root folder
 * otherwise. The settings are cached in the application cache under a key built from the list ID.
 * Constructors resolve the list, folder and file URL; the richer ones check the IsScpOn marker
 * file and the configuration file, then load the configuration and select a content type. Loading
 * reconciles cache and file by timestamp, creates a default when no file exists, and resolves the
 * current user's role assignments under elevated privileges. Update and Synchronize methods change
 * the in-memory configuration and save it back (refreshing the cache), while Display, Edit,
 * ViewDisallowed and GetDeniedFields answer permission questions unless DoesIgnoreSCP exempts the
 * user.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Xml.Serialization;
using Sysabex.SharePointColumnProtectorPro.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    /// <summary>
    /// An instance is bound to one web and one list. It computes user roles, the content type array
    /// and the enabled flag lazily, at most once each, so a new instance is needed to see those
    /// values change.
    /// </summary>
    public sealed class ContentTypeManager
    {
        #region const

        /// <summary>
        /// Name of the serialized configuration file. It is joined to the data folder URL to form
        /// currentFileUrl, and SaveConfiguration overwrites it on every save.
        /// </summary>
        private const string Filename = "ContentTypeCollection.xml";
        /// <summary>
        /// Name of an empty marker file in the data folder; Enabled = true creates it, and IsScpOn
        /// tests for a file of the same name.
        /// </summary>
        private const string IsScpOnName = "IsScpOn";
        /// <summary>
        /// Compared exactly in the constructors; an equal request is resolved with
        /// GetParentContentType, i.e. by ID prefix instead of exact ID.
        /// </summary>
        private const string ParentContentType = "0x0107";
        /// <summary>
        /// Used for exact-match selection in the constructors and, through StartsWith, to recognise
        /// derived content types in ViewDisallowed and GetDeniedFields.
        /// </summary>
        private const string DocumentSetContentType = "0x0120";
        /// <summary>
        /// Appended to an alert template name to get the protected variant and stripped to restore
        /// it; the Substring(length - 3) calls rely on it having exactly three characters.
        /// </summary>
        private const string SCPSuffix = "SCP";

        #endregion

        #region Private instance fields

        /// <summary>
        /// The SharePoint web.
        /// </summary>
        private readonly SPWeb currentWeb;

        /// <summary>
        /// List internal ID to be managed.
        /// </summary>
        private readonly Guid currentListID;

        /// <summary>
        /// SharePoint List object to be manage by ContentTypeManager.
        /// </summary>
        private readonly SPList currentSpList;

        /// <summary>
        /// List data folder, with '/forms/'
        /// </summary>
        private readonly SPFolder currentFolder;

        /// <summary>
        /// ContentTypeCollection address file name.
        /// </summary>
        private readonly string currentFileUrl;

        /// <summary>
        /// A flag to know if SCP is on.
        /// </summary>
        private bool on;

        /// <summary>
        /// ContentTypeCollection contains all content types.
        /// </summary>
        private ContentType contentType;

        /// <summary>
        /// SCP Configuration
        /// </summary>
        private ContentTypeConfiguration contentTypeConfiguration;

        /// <summary>
        /// Array of Content types being monitor.
        /// </summary>
        private ContentType[] contenTypes;

        /// <summary>
        /// Set only by the constructors that take a user or a content type ID, from whether the
        /// configuration file exists at that moment. It stays false for the other constructors, so
        /// Exists reports false there.
        /// </summary>
        private readonly bool currentFileExists;

        /// <summary>
        /// Taken from HttpContext.Current.Cache on first use by CurrentCache, so a real or faked
        /// HttpContext must exist by then.
        /// </summary>
        private Cache currentCache;
        /// <summary>
        /// Explicit user given to a constructor or the setter; when null, CurrentUser falls back to
        /// Web.CurrentUser on the next read.
        /// </summary>
        private SPUser currentUser;
        /// <summary>
        /// True by default from the private constructor; when true, the first build of userRoles
        /// also runs LoadUserPermissions, otherwise userRoles stays empty.
        /// </summary>
        private bool checkUserPermissions;
        /// <summary>
        /// Role assignments the current user was found to belong to. It is null until first built
        /// by UserRoles or LoadConfigurationMembers; after that both reuse the same collection.
        /// </summary>
        private RoleAssignmentCollection userRoles;

        /// <summary>
        /// Testing mode, this is the user info got from the timer job. All users current users are different.
        /// </summary>
        private List<string> timerJobUserNames;

        /// <summary>
        /// Passed into PermissionManager.CheckIfUserIsInRole together with timerJobUserNames, and
        /// reset to null at the start of LoadUserPermissions.
        /// </summary>
        private UserPrincipal timerJobUserPrincipal;
        /// <summary>
        /// Backing field for ContentTypeConfigurationCacheKey, built once per instance from the
        /// list ID.
        /// </summary>
        private string contentTypeConfigurationCacheKey;
        /// <summary>
        /// Null means the marker file has not been probed yet. The list-name constructor sets it to
        /// false when no list matches, so Enabled never calls IsScpOn on a null Folder.
        /// </summary>
        private bool? enabled;
        /// <summary>
        /// Union of every role assignment named in the Edit or Display permissions of the
        /// configured fields, one entry per login name. GetUserRoleAssignment tests the current
        /// user against each entry.
        /// </summary>
        private RoleAssignmentCollection userRoleAssignments = new RoleAssignmentCollection();

        #endregion

        #region Public instance properties

        public SPWeb Web
        {
            get
            {
                return currentWeb;
            }
        }

        internal ContentTypeConfiguration ContentTypeConfiguration
        {
            get
            {
                return this.contentTypeConfiguration;
            }
            set
            {
                this.contentTypeConfiguration = value;
            }
        }

        /// <summary>
        /// Built on first read and reused afterwards, so permission changes made later are not
        /// reflected in the same instance.
        /// </summary>
        public RoleAssignmentCollection UserRoles
        {
            get
            {
                if (userRoles == null)
                {
                    // Assigned before LoadUserPermissions runs because GetUserRoleAssignment reads
                    // and adds to this field directly rather than through the property.
                    userRoles = new RoleAssignmentCollection();

                    if (this.checkUserPermissions == true)
                    {
                        logger.Verbose("Checking user permissions");
                        LoadUserPermissions();
                    }

                    logger.Verbose(" ---- Current User {0} roles:  {1}", userRoles.Names);
                }
                return userRoles;
            }
        }

        public SPUser CurrentUser
        {
            get
            {
                if (this.currentUser == null)
                {
                    // If Web.CurrentUser gives null (for example an anonymous request), nothing is
                    // stored and the next read tries again.
                    this.currentUser = this.Web.CurrentUser;
                }

                return this.currentUser;
            }
            set
            {
                this.currentUser = value;
            }
        }

        /// <summary>
        /// Gets the list internal Id.
        /// </summary>
        private Guid CurrentListID
        {
            get
            {
                return this.currentListID;
            }
        }

        public SPList List
        {
            get
            {
                return this.currentSpList;
            }
        }

        private SPFolder Folder
        {
            get
            {
                return this.currentFolder;
            }
        }

        internal string FileUrl
        {
            get
            {
                return this.currentFileUrl;
            }
        }

        /// <summary>
        /// Cache key used to cache configuration XML tree of the SP.List.
        /// </summary>
        private string ContentTypeConfigurationCacheKey
        {
            get
            {
                if (this.contentTypeConfigurationCacheKey == null)
                {
                    // For example "ContentTypeConfigurationCacheKey" followed by the list GUID.
                    // Every instance for the same list in the application shares that cache entry.
                    this.contentTypeConfigurationCacheKey = "ContentTypeConfigurationCacheKey" + this.List.ID;
                }
                return contentTypeConfigurationCacheKey;
            }
        }

        /// <summary>
        /// List of ContentTypes of ContentTypeCollection object.
        /// </summary>
        public ContentType[] ContentTypes
        {
            get
            {
                if (this.contenTypes == null)
                {
                    // Computed only once per instance. If Synchronize later assigns a new array to
                    // the configuration, this property keeps returning the earlier one.
                    this.contenTypes = this.contentTypeConfiguration.ContentTypes;

                    ///
                    /// Gets used the Content Type Object to get the Name
                    /// 
                    SPContentType listCT;
                    foreach (ContentType contentType in this.contenTypes)
                    {
                        try
                        {
                            /// It cannots be so name of content type could be changed and it has to have 0x010 same.
                            listCT = this.List.ContentTypes[new SPContentTypeId(contentType.Id)];
                            contentType.Name = listCT.Name;
                            // Each resolved content type feeds its Edit and Display members into
                            // userRoleAssignments, which LoadUserPermissions then resolves against
                            // the user.
                            this.UpdateUserRoleAssignment(contentType);
                        }
                        catch (System.Exception ex)
                        {
                            logger.Unexpected("ContentType '{0} (GUID:[{1}])' does not exists for list '{2}'", ex, contentType.Name, contentType.Id, List.Title);
                        }
                    }
                }

                return this.contenTypes;
            }
        }

        /// <summary>
        /// Content Type Selected.
        /// </summary>
        public ContentType ContentType
        {
            get
            {
                return this.contentType;
            }
            set
            {
                this.contentType = value;
            }
        }

        public bool ContentTypeAvailable
        {
            get
            {
                // Calls LoadConfiguration on every read, which may read the file or even create a
                // default configuration. The result is false when no ContentType was selected.
                LoadConfiguration();
                return this.ContentType != null && this.ContentType.Available;
            }
        }

        /// <summary>
        /// If ContentTypeManager exists for a giving ListID.
        /// </summary>
        public bool Exists
        {
            get
            {
                return this.currentFileExists;
            }
        }

        /// <summary>
        /// Current web cache object.
        /// </summary>
        public Cache CurrentCache
        {
            get
            {
                // HttpContext.Current must be present on the first read; after that the stored
                // cache object is reused.
                if (this.currentCache == null)
                {
                    this.currentCache = HttpContext.Current.Cache;
                }

                return this.currentCache;
            }
        }

        /// <summary>
        /// Enable and desable the crensponding SCP.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // The first read probes the marker file through IsScpOn(false); later reads return
                // the stored answer without checking the file again.
                if (!enabled.HasValue)
                {
                    enabled = this.IsScpOn(false);
                }

                return enabled.Value;
            }
            set
            {
                // The stored flag is set before any file work, so the getter reports the requested
                // state even if creating or deleting the marker fails.
                this.enabled = value;

                if (value == true)
                {
                    // The marker is only created when it is not already present.
                    if (this.IsScpOn(false) == false)
                    {
                        try
                        {
                            // The write needs AllowUnsafeUpdates on the manager's web; it is
                            // switched back off after the folder update.
                            this.Web.AllowUnsafeUpdates = true;
                            // The folder is fetched again through the web by its server-relative
                            // URL rather than reusing the stored SPFolder object.
                            SPFolder folder = this.Web.GetFolder(this.Folder.ServerRelativeUrl);
                            // Adds a zero-length file, overwriting any existing one; only its
                            // existence matters to IsScpOn.
                            folder.Files.Add(IsScpOnName, new byte[] { }, true);
                            folder.Update();
                            this.Web.AllowUnsafeUpdates = false;
                            logger.Verbose("SCP Pro was successfuly turned on -> list {0}", List.Title);
                        }
                        catch (System.Exception Ex)
                        {
                            logger.Unexpected("Could not turn on SCP Pro on list {0}", Ex, List.Title);
                        }
                    }
                }
                else
                {
                    /// if it returns true that means IsScpOn can't delete the the files
                    if (this.IsScpOn(true) == true)
                    {
                        // IsScpOn(true) deletes the marker and returns false on success, so
                        // reaching this line means the marker is still there.
                        logger.Unexpected("Could not turn off SCP Pro on list {0}", List.Title); 
                    }

                }
            }
        }

        /// <summary>
        /// Write-only. It must be set before userRoles is first built, because later values do not
        /// rebuild the collection.
        /// </summary>
        public bool CheckUserPermissions
        {
            set
            {
                this.checkUserPermissions = value;
            }
        }

        public IgnoreSCPLevel IgnoreSCPLevel
        {
            get
            {
                // Requires a loaded configuration. The field is still null when a constructor
                // returned early because the list is off or its configuration file is missing.
                return this.contentTypeConfiguration.IgnoreSCPLevel;
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Gives code running outside a web request a minimal HttpContext, with a request for the
        /// web's URL and a response that discards output. The web is stored under the Items key
        /// that SPContext uses, so HttpContext.Current.Cache and SPContext.Current become usable.
        /// </summary>
        public static SPContext FakeSPContext(SPWeb contextWeb)
        {
            if (HttpContext.Current == null)
            {
                var request = new HttpRequest("", contextWeb.Url, "");
                HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
            }

            // An existing entry is kept, so within a real request the request's own web is not
            // replaced.
            if (HttpContext.Current.Items["HttpHandlerSPWeb"] == null)
            {
                HttpContext.Current.Items["HttpHandlerSPWeb"] = contextWeb;
            }

            return SPContext.Current;
        }

        /// <summary>
        /// Instance form of FakeSPContext for this manager's web; it does the same two steps but
        /// returns nothing.
        /// </summary>
        public void FakeHttpContext()
        {
            SPWeb contextWeb = this.Web;
            if (HttpContext.Current == null)
            {
                var request = new HttpRequest("", contextWeb.Url, "");
                HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
            }

            if (HttpContext.Current.Items["HttpHandlerSPWeb"] == null)
            {
                HttpContext.Current.Items["HttpHandlerSPWeb"] = contextWeb;
            } 
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// Constructor for setup action.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        private ContentTypeManager(SPWeb web)
        {
            // Base for every public constructor. on is passed to new ContentTypeConfiguration and
            // ContentType objects when they are created, until ResetSettings changes it.
            this.currentWeb = web;
            this.on = true;
            this.checkUserPermissions = true;
        }

        /// <summary>
        /// Constructor to load ContentTypeManager config file and id databse.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        /// <param name="listName">The List name from where this object is constructor.</param>
        public ContentTypeManager(SPWeb web, string listName)
            : this(web)
        {
            // Titles are matched case-insensitively and the first match wins; null means no list
            // has that title.
            this.currentSpList = ContentTypeManager.GetSPList(this.Web.Lists, listName);

            if (this.currentSpList != null)
            {
                this.currentListID = this.List.ID;
                this.currentFolder = GetDataFolder(this.List);
                // For example "Docs/Forms/ContentTypeCollection.xml" for a library named Docs.
                // This web-relative form is what Web.GetFile and IsScpOn use.
                this.currentFileUrl = this.Folder.Url + "/" + Filename;
            }
            else
            {
                // Without a list there is no folder, so Enabled is fixed to false and the marker
                // file is never probed.
                this.enabled = false;
            }
        }

        /// <summary>
        /// Constructor to load the ContentTypeMagager config file and id database.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        /// <param name="listID">The list GUID</param>
        public ContentTypeManager(SPWeb web, Guid listID)
            : this(web)
        {
            this.currentListID = listID;
            // Looked up by GUID, so this constructor assumes a list with that ID exists in the
            // web.
            this.currentSpList = this.Web.Lists[this.CurrentListID];

            this.currentFolder = GetDataFolder(this.List);
            this.currentFileUrl = this.Folder.Url + "/" + Filename;
        }

        /// <summary>
        /// Constructor to load the ContentTypeMagager config file and id database.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        /// <param name="listID">The list GUID</param>
        /// <param name="currentUser">The current user</param>        
        public ContentTypeManager(SPWeb web, Guid listID, SPUser currentUser)
            : this(web, listID)
        {
            this.currentUser = currentUser;
            SPFile file = Web.GetFile(this.FileUrl);
            // Captured once here; Exists reports this value for the rest of the instance's
            // lifetime.
            this.currentFileExists = file.Exists;

            // Reading Enabled probes the marker file. A list that is off or has no configuration
            // file returns without loading, which leaves contentTypeConfiguration null.
            if (!this.Enabled || !this.Exists)
                return;

            // Uses the overload that first fakes the HttpContext and SPContext for the web, so
            // this constructor also works outside a request.
            this.LoadConfiguration(web);
        }
        
        /// <summary>
        /// Constructor for memory configuration.
        /// </summary>
        /// <param name="web">The SPWeb</param>
        /// <param name="listID">The list GUID</param>
        /// <param name="contentTypeId"></param>
        public ContentTypeManager(SPWeb web, Guid listID, string contentTypeId)
            : this(web, listID)
        {

            SPFile spFile = this.Web.GetFile(this.FileUrl);
            // Same existence capture as the user constructor; Exists depends on it.
            this.currentFileExists = spFile.Exists;

            if (!this.Enabled || !this.Exists)
                return;

            // Unlike the user constructor, this loads without faking a context, so a live
            // HttpContext is needed for the cache.
            this.LoadConfiguration();

            // The three special IDs are resolved by prefix. For example, with configured IDs
            // "0x0101AB" and "0x0120CD", a request for "0x0120" picks the second. Any other ID
            // must match a configured ID exactly, or ContentType stays null.
            if (contentTypeId == ParentContentType)
            {
                this.ContentType = GetParentContentType(contentTypeId);
            }
            else
                if (contentTypeId == DocumentSetContentType)
            {
                this.ContentType = GetParentContentType(contentTypeId);
            }
            else
                if (contentTypeId == SPBuiltInContentTypeId.Item.ToString())
            {
                this.ContentType = GetParentContentType(contentTypeId);
            }
            else
            {
                this.ContentType = GetContentType(contentTypeId);
            }
        }


        /// <summary>
        /// Constructor for a default Content Type ContentTypeMagager database.
        /// </summary>
        /// <param name="web">The SPWeb</param>
        /// <param name="listID">The list GUID</param>
        /// <param name="currentUser">The current SharePoint user.</param>
        /// <param name="contentTypeId">The content type default is Item.</param>
        public ContentTypeManager(SPWeb web, Guid listID, SPUser currentUser, string contentTypeId)
            : this(web, listID, currentUser)
        {

            // Requires the base constructor to have loaded the configuration, i.e. the list is
            // enabled and the file exists, because both lookups iterate
            // contentTypeConfiguration.ContentTypes.
            if (contentTypeId == ParentContentType)
            {
                this.ContentType = GetParentContentType(contentTypeId);
            }
            else if (contentTypeId == DocumentSetContentType)
            {
                this.ContentType = GetParentContentType(contentTypeId);
            }
            else if (contentTypeId == SPBuiltInContentTypeId.Item.ToString())
            {
                this.ContentType = GetParentContentType(contentTypeId);
            }
            else
            {
                this.ContentType = GetContentType(contentTypeId);
            }
        }

        #endregion

        #region Public instance methods

        /// <summary>
        /// Joins member login names with commas and no spaces; for example, members A and B give
        /// "A,B". A null permission, a null member array or an empty array all give an empty
        /// string.
        /// </summary>
        private static string GetPermissionString(Permission permission)
        {
            if (permission == null || permission.Members == null)
                return string.Empty;

            StringBuilder builder = new StringBuilder();
            RoleAssignment[] array = permission.Members;
            int length1 = array.Length;
            for (int index = 0; index < length1; ++index)
            {
                RoleAssignment roleAssignment = array[index];
                builder.Append(roleAssignment.LoginName);
                // Adds a comma after every name except the last.
                if (length1 - 1 > index)
                    builder.Append(",");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Stamps LastModified in UTC, serializes to memory, overwrites the file in the data folder
        /// through the supplied web, and puts the same object in the cache. Elevated callers pass
        /// their elevated SPWeb here. LoadConfigurationMembers later compares this stamp with the
        /// file's TimeLastModified to judge whether the cache is stale.
        /// </summary>
        private void SaveConfiguration(ContentTypeConfiguration configuration, SPWeb web)
        {
            MemoryStream temp = new MemoryStream();
            configuration.LastModified = DateTime.UtcNow;
            ContentTypeManager.Serialize(temp, configuration);
            // Rewinds the stream so Files.Add reads the serialized bytes from the start; otherwise
            // the uploaded file would be empty.
            temp.Position = 0;

            web.AllowUnsafeUpdates = true;

            // The folder is resolved through the supplied web, so the write runs under that web's
            // identity.
            SPFolder folder = web.GetFolder(this.Folder.ServerRelativeUrl);
            folder.Files.Add(Filename, temp, true);
            folder.Update();

            web.AllowUnsafeUpdates = false;

            // Replaces any existing entry for this list, so other instances read this object on
            // their next load.
            this.CurrentCache.Insert((this.ContentTypeConfigurationCacheKey), configuration);
        }

        /// <summary>
        /// Gets a Content Type defined in the configure.xml by its content type id.
        /// </summary>
        /// <param name="ctId">The content type id.</param>
        /// <returns>Returns a ContentType object.</returns>
        private ContentType GetContentType(string ctId)
        {

            // Exact, case-sensitive match on the stored ID string; returns null when nothing
            // matches. Get, Update and UpdateAvailablity use the result directly, so they require
            // a configured ID.
            foreach (ContentType ct in this.contentTypeConfiguration.ContentTypes)
            {
                if (ct.Id == ctId)
                    return ct;
            }
            return null;
        }

        /// <summary>
        /// Returns the first configured content type, in array order, whose ID starts with ctId.
        /// For example, IDs ["0x0100AB", "0x0120CD"] with prefix "0x0120" give the second; null if
        /// none matches.
        /// </summary>
        private ContentType GetParentContentType(string ctId)
        {
            foreach (ContentType ct in this.contentTypeConfiguration.ContentTypes)
            {
                if (ct.Id.StartsWith(ctId))
                    return ct;
            }
            return null;
        }

        /// <summary>
        /// Prepends in place. For example, prefix "p_" turns ["Title"] into ["p_Title"]. A null
        /// array, or a null or empty prefix, leaves the array as it is.
        /// </summary>
        private static void UpdateArrayPrefix(string[] array, string prefix)
        {
            if ((array == null) || (prefix == null) || (prefix == string.Empty))
                return;

            int length = array.Length;
            for (int index = 0; index < length; ++index)
                array[index] = prefix + array[index];
        }

        /// <summary>
        /// Checks whether the flag file that turns SCP on exists, optionally deleting it.
        /// </summary>
        /// <param name="shouldDelete">True to delete the flag file.</param>
        /// <returns>True if the flag file still exists.</returns>
        public bool IsScpOn(bool shouldDelete)
        {
            bool isOn = false;
            // The path is Folder.Url plus "/IsScpOn", the same file name Enabled writes from
            // IsScpOnName.
            SPFile isOnFile = Web.GetFile(this.Folder.Url + "/IsScpOn");

            isOn = isOnFile.Exists;
            if (isOn)
            {
                if (shouldDelete)
                {
                    try
                    {
                        // A successful delete returns false without checking again. If Delete
                        // throws, the error is logged and the method falls through to report
                        // isOnFile.Exists.
                        isOnFile.Delete();
                        return false;
                    }
                    catch (Exception ex)
                    {
                        logger.Unexpected("IsScpOn -> action delete file '{0}'", ex, IsScpOnName);
                    }
                }
            }

            return isOnFile.Exists;
        }

        /// <summary>
        /// Returns the zero-based position of the field's link in FieldLinks. When the field is not
        /// linked, the result equals the number of links; for example, 5 links and no match give 5.
        /// </summary>
        public static int GetFieldOrder(SPContentType spContentType, System.Guid fieldId)
        {
            var links = spContentType.FieldLinks;

            //look for field link in these links with this id
            var i = 0;
            foreach (SPFieldLink f in links)
            {
                if (f.Id == fieldId)
                {
                    return i;
                }
                
                i++;
            }

            return i;
        }

        /// <summary>
        /// Builds one ColumnPermission per configured field of the content type. Each carries the
        /// list field's current title, the comma-joined Edit, Display and Deny logins, the ReadOnly
        /// flag and the field's position in the content type. Fields with internal names
        /// Created_x0020_By and Modified_x0020_By are left out.
        /// </summary>
        public List<ColumnPermission> Get(string contentTypeId)
        {
            List<ColumnPermission> columnPermissions = new List<ColumnPermission>();

            ContentType ct = this.GetContentType(contentTypeId);
            // Both the configured content type and the list's SPContentType must exist for this
            // ID, since ct is used without a null check.
            SPContentType spContentType = List.ContentTypes[new SPContentTypeId(contentTypeId)];

            foreach (Field field in ct.Fields)
            {
                // The configured field must still exist in the list's field collection;
                // SynchronizeLastContentTypeRemovedFromList drops configured fields that no longer
                // do.
                SPField spField = List.Fields[field.Id];
                string title = spField.Title;
                // When the configured field has this ID, its title comes from the resource string
                // instead of the list field's title. The string is compared with Guid.ToString(),
                // which gives lowercase hyphenated text.
                string CreatedInfo = "8c06beca-0777-48f7-91c7-6da68bc07b69";
                if (CreatedInfo.CompareTo(field.Id.ToString()) == 0)
                    title = Resources.Sysabex_SharepointColumnProtectorPro.CreatedInfoField_Title;

                // CompareTo returns 0 on equality, so a row is added only when the internal name
                // is neither of the two names.
                if ("Created_x0020_By".CompareTo(spField.InternalName) != 0
                    && "Modified_x0020_By".CompareTo(spField.InternalName) != 0)
                {
                    var fieldOrder = GetFieldOrder(spContentType, spField.Id);
                    var columnPermission = new ColumnPermission(title, field.Id, GetPermissionString(field.Edit),
                                                                  GetPermissionString(field.Display),
                                                                  GetPermissionString((field.Deny)),
                                                                  field.ReadOnly, fieldOrder);
                    columnPermissions.Add(columnPermission);

                }
            }

            // Row order is whatever ColumnPermission.SortByReadOnly defines.
            columnPermissions.Sort(ColumnPermission.SortByReadOnly);

            return columnPermissions;
        }

        /// <summary>
        /// Resolves contentTypeConfiguration from the shared cache, then the file, then a newly
        /// created default, in that order of preference, and then builds userRoles if not yet
        /// built. A cached copy is discarded when its LastModified is unset or older than the
        /// file's TimeLastModified by more than two seconds. That way edits written to the file
        /// outside this cache entry are picked up.
        /// </summary>
        private void LoadConfigurationMembers()
        {
            object cacheItem = this.CurrentCache.Get(ContentTypeConfigurationCacheKey);

            try
            {
                // The cast sits inside the try, so a cached object of an unexpected type is
                // logged, evicted and treated as absent.
                if (cacheItem != null)
                {
                    this.contentTypeConfiguration = (ContentTypeConfiguration)(cacheItem);
                }
            }
            catch (Exception ex)
            {
                logger.Unexpected("Loading scp configuration from cache error.", ex);
                try
                {
                    this.CurrentCache.Remove(ContentTypeConfigurationCacheKey);
                }
                catch 
                { 

                }
                cacheItem = null;
            }

            SPFile file = null;
            try
            {
                // GetFile failures are swallowed; a null file then leads to the create-default
                // path below.
                file = this.Web.GetFile(this.FileUrl);
            }
            catch (Exception)
            { 
                /// file exception
            }

            // fileTimeLastModified stays at MinValue unless the timestamp comparison below runs.
            DateTime fileTimeLastModified = DateTime.MinValue;
            bool cacheDateChanged = false;
            if (file != null && file.Exists && cacheItem != null)
            {

                ///
                /// ContentTypeConfiguration.LastModified - is the datetime when the scp configuration was last saved
                /// The file.TimeLastModified - is the datetime lastmodyfied 
                /// 

                try
                {
                    fileTimeLastModified = file.TimeLastModified;
                    logger.Verbose("checking if file modifications(" + fileTimeLastModified.ToString() + ") > configuration last modifications time(" + this.contentTypeConfiguration.LastModified.AddSeconds(2).ToString() + ")");

                    // For example, a configuration stamped 10:00:00 with the file modified at
                    // 10:00:01 keeps the cache. A file modified at 10:00:05, or LastModified equal
                    // to MinValue, drops it. The two seconds cover the upload landing just after
                    // SaveConfiguration sets its stamp.
                    if ((this.contentTypeConfiguration.LastModified > DateTime.MinValue) && (fileTimeLastModified <= this.contentTypeConfiguration.LastModified.AddSeconds(2)))
                    {
                        
                    }
                    else
                    {
                        /// the lastmodified date of the file
                        /// Loads the config from file
                        cacheItem = null;

                        /// invalidates the cache module 
                        cacheDateChanged = true;

                        logger.Verbose("update modification Date");
                    }
                }
                catch (Exception ex)
                {
                    // A failure while comparing is logged and leaves cacheItem set, so the cached
                    // configuration stays in use.
                    logger.High("Could not compare modifications date:" + ex.Message);
                }
            }


            if (cacheItem == null)
            {
                if (file != null && file.Exists)
                {
                    logger.Verbose("get configuration from file");
                    using (Stream stream = file.OpenBinaryStream())
                    {
                        // Deserialization errors are not caught here and reach the caller.
                        this.contentTypeConfiguration = ContentTypeManager.Deserialize(stream);
                        if (cacheDateChanged)
                        {
                            // When a newer file triggered the reload, LastModified takes the
                            // file's time so the next comparison keeps the cache instead of
                            // reloading on every call.
                            this.contentTypeConfiguration.LastModified = fileTimeLastModified;
                        }
                    }

                    // Replaces the stale cache entry with the freshly read object.
                    this.CurrentCache.Insert((this.ContentTypeConfigurationCacheKey), this.contentTypeConfiguration);
                }
                else
                {
                    // No file: CreateConfiguration builds, saves and caches a default, then
                    // LoadConfiguration re-enters this method and finds it in the cache. The
                    // nested call already built userRoles, which is why this path returns early.
                    this.CreateConfiguration();
                    this.LoadConfiguration();
                    this.CurrentCache.Insert((this.ContentTypeConfigurationCacheKey), this.contentTypeConfiguration);
                    return;
                }
            }

            // Reads the object back from the cache, so this instance works on the same object
            // other instances of the list get.
            this.contentTypeConfiguration = (ContentTypeConfiguration)this.CurrentCache[ContentTypeConfigurationCacheKey];

            // Same lazy build as the UserRoles getter, done here so role checks are ready right
            // after loading.
            if (this.userRoles == null)
            {
                this.userRoles = new RoleAssignmentCollection();

                if (this.checkUserPermissions == true)
                {
                    logger.Verbose("Checking user permissions");
                    this.LoadUserPermissions();
                }
            }
        }

        /// <summary>
        /// Needs HttpContext.Current, because the cache comes from it.
        /// </summary>
        public void LoadConfiguration()
        {
            this.LoadConfigurationMembers();
        }

        /// <summary>
        /// For callers outside a request: a context for contextWeb is faked first, then loading
        /// proceeds as usual.
        /// </summary>
        public void LoadConfiguration(SPWeb contextWeb)
        {
            ContentTypeManager.FakeSPContext(contextWeb);
            this.LoadConfigurationMembers();
        }

        /// <summary>
        /// Logs the HTTP and Windows identities for diagnosis, then fills userRoles through
        /// GetUserRoleAssignment when content types are configured. The logging steps have their
        /// own try blocks, so their failures do not stop role resolution.
        /// </summary>
        private void LoadUserPermissions()
        {
            // Resets the remembered principal before the role checks below.
            this.timerJobUserPrincipal = null;

            if (HttpContext.Current.User != null)
            {
                try
                {
                    logger.Verbose("----------------- HttpContext Current User Identity = {0}' ----------------- ", HttpContext.Current.User.Identity.Name);
                    logger.Verbose("Authenticated: {0},AuthenticationType: {1}", HttpContext.Current.User.Identity.IsAuthenticated, HttpContext.Current.User.Identity.AuthenticationType);
                }
                catch (Exception)
                {
                }

                try
                {
                    logger.Verbose("-----------------  Current WindowsIdentity = {0} ----------------------'", WindowsIdentity.GetCurrent().Name);
                    WindowsIdentity wi = WindowsIdentity.GetCurrent();
                    string sid = string.Empty;
                    try
                    {
                        // Owner or its domain SID may be missing; the inner catch leaves sid
                        // empty, and the domain SID line is then skipped.
                        sid = wi.Owner.AccountDomainSid.Value;
                    }
                    catch
                    {
                    }
                    logger.Verbose("Authenticated: {0}, Anonymous: {1}, Guest: {2}, sid: {3}",
                                   WindowsIdentity.GetCurrent().IsAuthenticated,
                                   WindowsIdentity.GetCurrent().IsAnonymous,
                                   WindowsIdentity.GetCurrent().IsGuest,
                                   WindowsIdentity.GetCurrent().Owner.Value);
                    if (!string.IsNullOrEmpty(sid))
                        logger.Verbose("Domain SID:{0}", sid);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                logger.Verbose("------------------------ Http Context User does not exists ( -> SharePoint Timer service job ) --------------------------");
            }


            try
            {
                logger.Verbose("get User Access Rights");
                // The first read of ContentTypes also fills userRoleAssignments, which
                // GetUserRoleAssignment needs.
                if (this.ContentTypes != null)
                {
                    this.GetUserRoleAssignment();
                }

                logger.Verbose("User {0} is in roles:{1}", CurrentUser.LoginName, userRoles.Names);
            }
            catch (Exception)
            {
                logger.Unexpected("Colud not get all user {0} roles", CurrentUser.LoginName, userRoles.Names);
            }

        }

        /// <summary>
        /// Adds each Edit and Display member of the content type's fields to userRoleAssignments;
        /// Deny members are not collected. It does nothing for a content type without fields or
        /// when CurrentUser is null. A failure on one field skips only that field.
        /// </summary>
        private void UpdateUserRoleAssignment(ContentType ct)
        {
            if (ct.Fields != null && ct.Fields.Length > 0 && this.CurrentUser != null)
            {
                for (int i = 0; i < ct.Fields.Length; i++)
                {
                    try
                    {
                        if (ct.Fields[i].Edit != null && ct.Fields[i].Edit.Members != null)
                        {
                            for (int j = 0; j < ct.Fields[i].Edit.Members.Length; j++)
                            {
                                // Adding only when the login-name lookup gives null keeps one
                                // entry per login; for example, a login listed in both Edit and
                                // Display is added once.
                                if (this.userRoleAssignments[ct.Fields[i].Edit.Members[j].LoginName] == null)
                                    this.userRoleAssignments.Add(ct.Fields[i].Edit.Members[j]);
                            }

                        }
                        if (ct.Fields[i].Display != null && ct.Fields[i].Display.Members != null)
                        {
                            for (int j = 0; j < ct.Fields[i].Display.Members.Length; j++)
                            {
                                if (this.userRoleAssignments[ct.Fields[i].Display.Members[j].LoginName] == null)
                                    this.userRoleAssignments.Add(ct.Fields[i].Display.Members[j]);
                            }

                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Call once per page, checks if current user is in RoleAssignments for content type.
        /// </summary>
        private void GetUserRoleAssignment()
        {
            SPSecurity.CodeToRunElevated elevatedHandler = null;

            /// if cache is clear by other worker thread then reparse the contenttypes.
            /// tested pratice on ContentTypes[a] == null.
            if (this.ContentTypes != null && this.userRoleAssignments.Count == 0)
            {
                // ContentTypes fills userRoleAssignments only the first time it is computed, so an
                // empty set here is refilled by walking every content type again.
                foreach (ContentType contentType in ContentTypes)
                {
                    this.UpdateUserRoleAssignment(contentType);
                }
            }

            // No role lookups run without candidate assignments or without a user.
            if (this.userRoleAssignments.Count > 0 && this.CurrentUser != null)
            {
                if (elevatedHandler == null)
                {
                    elevatedHandler = () =>
                    {
                        // A new SPSite and SPWeb are opened inside the elevated delegate so the
                        // group lookups run with elevated rights; objects taken from the caller
                        // keep their original identity.
                        using (SPSite spSite = new SPSite(this.Web.Site.ID))
                        {
                            using (SPWeb spWeb = spSite.OpenWeb(this.Web.ID))
                            {
                                List<string> localTimerJobUserNames;
                                UserPrincipal localTimerJobUserPrincipal;

                                foreach (RoleAssignment ra in userRoleAssignments)
                                {
                                    try
                                    {
                                        // Assignments already in userRoles are skipped, so
                                        // repeated calls only test new candidates.
                                        if (userRoles[ra.LoginName] == null)
                                        {
                                            localTimerJobUserNames = null;
                                            localTimerJobUserPrincipal = null;
                                            // The remembered names and principal go in, and fresh
                                            // values come back through the out parameters; a true
                                            // result adds the assignment to the user's roles.
                                            if (PermissionManager.CheckIfUserIsInRole(ra, this.CurrentUser, spWeb.Groups, this.timerJobUserNames, this.timerJobUserPrincipal, out localTimerJobUserNames, out localTimerJobUserPrincipal) == true)
                                            {
                                                userRoles.Add(ra);
                                            }
                                            // The first call that returns non-null names sets both
                                            // remembered fields; out values from later calls are
                                            // ignored.
                                            if (this.timerJobUserNames == null)
                                            {
                                                this.timerJobUserNames = localTimerJobUserNames;
                                                this.timerJobUserPrincipal = localTimerJobUserPrincipal;
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                    };
                }
                // Runs synchronously, so userRoles contains its additions when this returns.
                SPSecurity.RunWithElevatedPrivileges(elevatedHandler);


            }/// END: (this.userRoleAssignments.Count > 0 && this.CurrentUser != null)
        }

        /// <summary>
        /// This is running elevated with code to rune elevated rights
        /// </summary>
        /// <param name="copyPermissions"></param>
        public void ResetSettings(bool copyPermissions)
        {
            // on feeds CreateConfiguration and every ContentType that Synchronize creates for new
            // list content types.
            this.on = copyPermissions;


            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite spSite = new SPSite(Web.Site.ID))
                {
                    using (SPWeb spWeb = spSite.OpenWeb(Web.ID))
                    {
                        // The delete runs through the elevated web, with AllowUnsafeUpdates
                        // switched on around it.
                        spWeb.AllowUnsafeUpdates = true;
                        SPFile file = spWeb.GetFile(this.FileUrl);
                        if (file.Exists)
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception ex)
                            {
                                logger.Unexpected("ResetSettings -> action delete file '{0}'", ex, this.FileUrl);
                            }
                        }
                        spWeb.AllowUnsafeUpdates = false;
                    }
                }
            });

            // Removing the cache entry is what makes the reload go to storage; without it the old
            // configuration would still be served from the cache.
            this.CurrentCache.Remove(ContentTypeConfigurationCacheKey);

            this.LoadConfiguration();

            this.Synchronize(false);
        }

        private void CreateConfiguration()
        {
            // Builds a default configuration from the list fetched by CurrentListID through an
            // elevated web, and saves it through that same web; SaveConfiguration also caches it.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite spSite = new SPSite(Web.Site.ID))
                {
                    using (SPWeb spWeb = spSite.OpenWeb(Web.ID))
                    {
                        ContentTypeConfiguration temp = new ContentTypeConfiguration(spWeb.Lists[this.CurrentListID], this.on);
                        this.SaveConfiguration(temp, spWeb);
                    }
                }
            });
        }

        /// <summary>
        /// This function is elevated with code to rune elevated rights.
        /// </summary>
        /// <param name="columnPermissions">Gets the column permissions with new settings.</param>
        /// <param name="contentTypeId">The content type id.</param>
        public void Update(List<ColumnPermission> columnPermissions, string contentTypeId)
        {
            ContentType ct = this.GetContentType(contentTypeId);
            ct.CustomSettings = true;

            foreach (Field field in ct.Fields)
            {
                // Matched by field ID; a null result means the caller sent no row for this field.
                ColumnPermission columnPermission = ColumnPermission.Get(columnPermissions, field.Id);
                if (columnPermission != null)
                {
                    /// Only updating edit when it is exists on columnPermission
                    RoleAssignment[] edit = RoleAssignment.GetArray(columnPermission.EditCommaSeparatedAccounts, this.List);
                    if (field.Edit == null)
                    {
                        field.Edit = new Permission(edit);
                    }
                    else
                    {
                        field.Edit.Members = edit;
                    }

                    /// Only updating display when it is exists on columnPermission
                    RoleAssignment[] display = RoleAssignment.GetArray(columnPermission.DisplayCommaSeparatedAccounts, this.List);
                    if (field.Display == null)
                    {
                        field.Display = new Permission(display);
                    }
                    else
                    {
                        field.Display.Members = display;
                    }

                    /// Only updating deny when it is exists on columnPermission
                    RoleAssignment[] deny = RoleAssignment.GetArray(columnPermission.DenyCommaSeparatedAccounts, this.List);
                    if (field.Deny == null)
                    {
                        field.Deny = new Permission(deny);
                    }
                    else
                    {
                        field.Deny.Members = deny;
                    }
                }

            }


            // Nothing in this method elevates, so any elevation has to come from the caller.
            SaveConfiguration(this.contentTypeConfiguration, Web);
        }

        /// <summary>
        /// Updates avaialble 
        /// </summary>
        /// <param name="contentTypeId"></param>
        /// <param name="available"></param>
        public void UpdateAvailablity(string contentTypeId, bool available)
        {
            // Changes the Available flag of one configured content type and saves the whole
            // configuration.
            ContentType ct = this.GetContentType(contentTypeId);
            ct.Available = available;
            SaveConfiguration(this.contentTypeConfiguration, Web);
        }

        public void UpdateAvailablity(bool available)
        {

            // Applies the same availability to every configured content type and saves once at the
            // end.
            foreach (ContentType ct in this.contentTypeConfiguration.ContentTypes)
            {
                ct.Available = available; 
            }
            SaveConfiguration(this.contentTypeConfiguration, Web);
        }


        /// <summary>
        /// This function is elevated with code to run elevated rights
        /// </summary>
        /// <param name="ignoreSCPLevel">The new ignore SCP level.</param>
        public void Update(IgnoreSCPLevel ignoreSCPLevel)
        {
            // Reloads first so the new level is applied to the current cached configuration, then
            // saving refreshes the cache and the file.
            this.LoadConfiguration();
            this.contentTypeConfiguration.IgnoreSCPLevel = ignoreSCPLevel;
            SaveConfiguration(this.contentTypeConfiguration, Web);
        }

        /// <summary>
        /// A hidden list field counts as disabled; SynchronizeChangesInListContentType and
        /// ViewDisallowed skip such fields.
        /// </summary>
        public static bool FieldDisabled(SPField spField)
        {
            return spField.Hidden;
        }

        /// <summary>
        /// Checks if SPUser has the right to display this field.
        /// </summary>
        /// <param name="spField">The SPList.</param>
        /// <param name="user">The user to check right.</param>
        /// <returns></returns>
        public bool Display(SPField spField, SPUser user)
        {
            // Exempt users get true at once. Otherwise the field is looked up by ID in the
            // selected ContentType, which must be set; a field not configured there gives false.
            if (user != null && DoesIgnoreSCP(user))
                return true;

            Field field = Field.Get(this.ContentType.Fields, spField.Id);
            return Display(user, field);
        }

        /// <summary>
        /// Checks if SPUser has permission to Display Field.
        /// </summary>
        /// <param name="user">SPUser who make the request.</param>
        /// <param name="field">Field to evaluate.</param>
        /// <returns></returns>
        public bool Display(SPUser user, Field field)
        {
            // false asks RoleAssignment.Exist for the display check, while the Edit overload
            // passes true; this manager is passed along for its role data.
            if (field != null && RoleAssignment.Exist(user, Web.Groups, field, false, this))
            {
                logger.Verbose("User can view field '{0}'", field.InternalName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if SPUser has the right to edit this field.
        /// </summary>
        /// <param name="spField">The SPField.</param>
        /// <param name="user">The user to check right.</param>
        /// <returns>True if it does have right, false if it doesn't.</returns>
        public bool Edit(SPField spField, SPUser user)
        {
            // Same shape as Display: exempt users pass, otherwise the selected ContentType must be
            // set and the field must be configured in it.
            if (user != null && DoesIgnoreSCP(user))
                return true;
            Field field = Field.Get(this.ContentType.Fields, spField.Id);
            return Edit(user, field);
        }

        /// <summary>
        /// Checks if SPUser has permission to Edit Field.
        /// </summary>
        /// <param name="user">SPUser who make the request.</param>
        /// <param name="field">Field to evaluate.</param>
        /// <returns></returns>
        public bool Edit(SPUser user, Field field)
        {
            if (field != null && RoleAssignment.Exist(user, Web.Groups, field, true, this))
            {
                logger.Verbose("User can edit this field");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if user is prevented from viewing a view.
        /// </summary>
        /// <param name="view">The view</param>
        /// <param name="user">The Sharepoint user to check read ability.</param>
        /// <param name="isGridType">Boolean to indicate whether the view is a gried type.</param>
        /// <returns>Returns a boolean.</returns>
        public bool ViewDisallowed(SPView view, SPUser user, bool isGridType,
                                    out List<string> userHiddenColumnsNames, out List<string> userReadOnlyColumnsNames)
        {
            var hiddenColumns = new List<string>();
            List<string> readOnlyColumns = new List<string>();

            userHiddenColumnsNames = new List<string>();
            userReadOnlyColumnsNames = new List<string>();

            if (this.DoesIgnoreSCP(user)) return false;

            bool isGridView = false;
            // A view counts as a grid when the caller says so or its Type equals "grid" in any
            // letter case.
            if (isGridType || view.Type.ToLower() == "grid")
                isGridView = true;


            bool returnValue = false;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                foreach (String fieldName in view.ViewFields)
                {
                    SPField spField = this.List.Fields.GetFieldByInternalName(fieldName);
                    // The original internal name is kept for the output lists because spField may
                    // be replaced by a substitute field below.
                    string spOriginalInternalName = spField.InternalName;
                    if (!ContentTypeManager.FieldDisabled(spField))
                    {
                        foreach (ContentType ct in this.contentTypeConfiguration.ContentTypes)
                        {
                            // Display and Edit read this.ContentType, so it is switched on each
                            // iteration and is not restored afterwards.
                            this.ContentType = ct;
                            if (ct.Available)
                            {
                                // Names in these GlobalConstants groups are redirected to fixed
                                // list fields, so permissions configured on those fields apply;
                                // the list must contain each field looked up by GUID.
                                if (ContentTypeManager.IsTitleField(fieldName))
                                {
                                    spField = this.List.Fields[new System.Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247")];
                                }
                                if (ContentTypeManager.IsFileLeafRefField(fieldName))
                                {
                                    spField = this.List.Fields[new System.Guid("8553196d-ec8d-4564-9861-3dbe931050c8")];
                                }
                                if (ContentTypeManager.IsCreatedInfoField(fieldName))
                                {
                                    spField = this.List.Fields[SPBuiltInFieldId.Created];
                                }

                                // On lists that are not document libraries, document-set-derived
                                // content types skip non-title fields. Title fields are checked
                                // against the second fixed GUID field instead.
                                if (ct.Id.StartsWith(ContentTypeManager.DocumentSetContentType))
                                {
                                    /// In case the Document set is not on Library List type, then SPBuiltInFieldId.LinkFileNameNoMenu = { 8553196(recommended) or FA564E0F (defaut title field)(they could have) } will have Enabled = false

                                    if (this.List.BaseType != SPBaseType.DocumentLibrary)
                                    {
                                        // continue moves on to the next content type, not the next
                                        // view field.
                                        if (ContentTypeManager.IsTitleField(fieldName) == false)
                                            continue;
                                        spField = this.List.Fields[new System.Guid("8553196d-ec8d-4564-9861-3dbe931050c8")];
                                    }
                                }
                                // Grid views: a field the user cannot edit is hidden when it also
                                // cannot be displayed. Otherwise it is marked read-only, unless
                                // the list field is already ReadOnlyField.
                                if (isGridView && !this.Edit(spField, user))
                                {
                                    if (!this.Display(spField, user))
                                    {
                                        returnValue = true;
                                        hiddenColumns.Add(spOriginalInternalName);
                                        break;
                                    }
                                    else
                                    {
                                        if (!spField.ReadOnlyField)
                                        {
                                            returnValue = true;
                                            readOnlyColumns.Add(spOriginalInternalName);
                                            break;
                                        }
                                    }
                                }

                                // Non-grid views: only fields configured in this content type that
                                // the user can neither display nor edit are reported, and these go
                                // to the hidden list.
                                if (Field.Get(this.ContentType.Fields, spField.Id) != null
                                    && !this.Display(spField, user)
                                    && !this.Edit(spField, user))
                                {
                                    if (!this.Display(spField, user))
                                    {
                                        returnValue = true;
                                        hiddenColumns.Add(spOriginalInternalName);
                                        break;
                                    }
                                    else
                                    {
                                        if (!spField.ReadOnlyField)
                                        {
                                            returnValue = true;
                                            readOnlyColumns.Add(spOriginalInternalName);
                                            break;
                                        }
                                    }


                                }

                            }
                        }
                    }

                }
            });

            // Copied out after the elevated block because C# does not allow out parameters to be
            // assigned inside an anonymous delegate.
            userHiddenColumnsNames.AddRange(hiddenColumns);
            userReadOnlyColumnsNames.AddRange(readOnlyColumns);

            return returnValue;
        }

        /// <summary>
        /// Exact, case-sensitive membership tests against the constant name arrays in
        /// GlobalConstants.
        /// </summary>
        public static bool IsFileLeafRefField(string fieldName)
        {
            return IsInArray(GlobalConstants.ITEM_ACTION_MENU_FIELDS, fieldName);
        }

        public static bool IsTitleField(string fieldName)
        {
            return IsInArray(GlobalConstants.TITLE_FIELDS, fieldName);
        }
        public static bool IsCreatedInfoField(string fieldName)
        {
            return IsInArray(GlobalConstants.HIDDEN_FIELDS, fieldName);
        }

        /// <summary>
        /// Undoes TryToAttachAlerts. If the list's template name ends in "SCP", the list is
        /// switched to the template without the suffix. Then every alert in the web is passed to
        /// UpdateAlert. Exceptions are logged and swallowed, and the caller gets no result.
        /// </summary>
        public void TryToDettachAlerts(SPWeb currWeb)
        {
            bool alertSuccess = true;
            try
            {
                logger.Verbose("TryToDettachAlerts() start");

                SPList currList = currWeb.Lists[this.List.ID];

                logger.Verbose("Gets SPAlertTemplateCollection for list '{0}' (Web '{1}')", this.List, this.Web.Url);
                // Templates are looked up in the collection of the SPWebService that is the web
                // application's parent.
                var alertColl = new SPAlertTemplateCollection(currWeb.Site.WebApplication.Parent as SPWebService);
                if (currList.AlertTemplate != null)
                {
                    var alertName = currList.AlertTemplate.Name;
                    logger.Verbose("List alert template name=" + alertName);
                    if (alertName.EndsWith(SCPSuffix))
                    {
                        // Drops the three-character suffix; for example, "MyTemplateSCP" becomes
                        // "MyTemplate".
                        alertName = alertName.Substring(0, alertName.Length - 3);
                        SPAlertTemplate alertTemplate = alertColl[alertName];
                        if (alertTemplate == null)
                        {
                            // A missing base template aborts the whole method through the outer
                            // catch, so no alerts are updated.
                            throw new Exception("Failed to find template " + alertName + "in the template collection.");
                        }
                        logger.Verbose("Alert template to restored = '{0}'", alertTemplate.Name);
                        currList.AlertTemplate = alertTemplate;
                        try
                        {
                            currList.Update();
                            alertSuccess = true;
                            logger.Verbose("Alert template:'{0}' was succesfuly resored for list '{1}'.", currList.AlertTemplate, currList.Title);
                        }
                        catch (Exception ex)
                        {
                            logger.Unexpected("SharePoint Alerts Functionality may not work on this list. Could not attached SCP Pro alert template '{0}' from list {1}",
                                alertName, this.currentSpList.Title);
                            logger.Unexpected(ex.Message);
                            alertSuccess = false;
                        }
                        // Alerts are only updated when the list update succeeded.
                        if (alertSuccess)
                        {
                            for (int i = 0; i < currWeb.Alerts.Count; i++)
                            {
                                UpdateAlert(i, currWeb, alertName, alertColl);
                            }
                        }
                    }
                    else
                    {
                        // The list already uses an unsuffixed template; alerts are still walked so
                        // individual alerts that kept a suffixed template are restored.
                        for (int i = 0; i < currWeb.Alerts.Count; i++)
                        {
                            UpdateAlert(i, currWeb, alertName, alertColl);
                        }
                    }
                }
                else
                {
                    logger.Verbose("List {0} has no alert template", List.Title);
                    for (int i = 0; i < currWeb.Alerts.Count; i++)
                    {
                        UpdateAlert(i, currWeb, string.Empty, alertColl);
                    }
                }

                logger.Verbose("TryToDettachAlerts() end");
            }
            catch (Exception ex)
            {
                logger.Verbose("TryToDettachAlerts() end with errors");
                logger.Unexpected(ex.Message);
            }
        }

        /// <summary>
        /// Restores one alert. Only alerts on this list whose template name ends in "SCP" are
        /// changed. The alertName argument is overwritten with the alert's own template name before
        /// use, so what callers pass does not matter. Update failures and missing base templates
        /// are logged for that alert only, and the caller's loop continues.
        /// </summary>
        private void UpdateAlert(int index, SPWeb web, string alertName, SPAlertTemplateCollection alertColl)
        {
            SPAlert alert = web.Alerts[index];
            string userName = string.Empty;
            if (alert.User != null)
                userName = alert.User.LoginName;
            if (alert.AlertTemplate != null)
            {
                if (alert.ListID == List.ID)
                {
                    logger.Verbose("----------------  Web '{0}', List '{1}', Alert '{2}', User '{3}' -> template '{4}'  ",
                        alert.List.ParentWebUrl, alert.Title, alert.List.Title, userName, alert.AlertTemplateName);
                    alertName = alert.AlertTemplateName;
                    if (alertName.EndsWith(SCPSuffix))
                    {
                        alertName = alertName.Substring(0, alertName.Length - 3);
                        SPAlertTemplate alertTemplate = alertColl[alertName];
                        if (alertTemplate != null)
                        {
                            alert.AlertTemplate = alertTemplate;
                            try
                            {
                                alert.Update();
                                logger.Verbose("Template:'{0}' was succesfuly resored fom alert '{1}'.", alert.AlertTemplate, alert.Title);
                            }
                            catch (Exception ex)
                            {
                                logger.Unexpected("SharePoint Functionality will for one or more alerts. Could not detach SCP Pro alert template '{0}' from alert {1}",
                                        alertTemplate.Name + SCPSuffix, alert.Title);
                                logger.Unexpected(ex.Message);
                            }
                        }
                        else
                        {
                            logger.Unexpected("SharePoint Functionality will for one or more alerts. Could not detach SCP Pro alert template '{0}' from alert {1}", alertName + SCPSuffix, alert.Title);
                            logger.Unexpected("Colud not found SharePoint Alert template '{0}'", alertName);
                        }
                    }
                }
            }
            else
            {
                logger.Medium("----------------  Web '{0}', List '{1}', Alert '{2}', User '{3}' has no template ",
                    alert.List.ParentWeb.Url, alert.List.Title, alert.Title, userName);
            }
        }

        /// <summary>
        /// This function copies List alert template name and attaches "SCP" sufix to it. If the alert template doesn't exist then it will Excauption is trown
        /// After that is going through all alers that exists on the web. If alert sent email on this list then it copies list template alert and attach SCP sufix    
        /// </summary>
        /// <param name="currWeb">Current context SPWeb</param>
        public bool TryToAttachAlerts(SPWeb currWeb)
        {
            // Uses a logger created for this call; AttachAlerts still logs through the shared
            // static logger.
            SCPLogger localLogger = new SCPLogger("ContentTypeManager");
            bool alertSuccess = true;
            try
            {

                localLogger.Verbose("TryToAttachAlerts() start");

                SPList spList = currWeb.Lists[this.List.ID];

                localLogger.Verbose("Gets SPAlertTemplateCollection for list '{0}' (web '{1}')", List.Title, this.Web.Url);
                var alertColl = new SPAlertTemplateCollection(currWeb.Site.WebApplication.Parent as SPWebService);
                if (spList.AlertTemplate != null)
                {
                    var alertName = spList.AlertTemplate.Name;
                    localLogger.Verbose("list alert template name=" + alertName);
                    // A list template that already ends in the suffix skips the list update, but
                    // alerts are still walked.
                    if (!alertName.EndsWith(SCPSuffix))
                    {
                        // For example, "MyTemplate" becomes "MyTemplateSCP", which must already
                        // exist in the template collection.
                        alertName += SCPSuffix;
                        SPAlertTemplate alertTemplate = alertColl[alertName];
                        if (alertTemplate == null)
                        {
                            alertSuccess = false;
                            localLogger.Unexpected("SCP Pro Alerts Functionality will not work on this list. Failed to find template " + alertName + "in the alert template collection.");
                            // Returning here means no alert is changed when the list cannot be
                            // switched.
                            return alertSuccess;
                        }
                        spList.AlertTemplate = alertTemplate;
                        try
                        {
                            spList.Update();
                            localLogger.Verbose("Alert template:'{0}' was succesfuly attached to list '{1}'.", spList.AlertTemplate, spList.Title);
                        }
                        catch (Exception ex)
                        {
                            localLogger.Unexpected("SCP Pro Alerts Functionality will not work on this list. Could not attached alert template '{0}' to list {1}", alertName, this.currentSpList.Title);
                            localLogger.Unexpected(ex.Message);
                            alertSuccess = false;
                        }
                        if (alertSuccess)
                        {
                            for (int i = 0; i < currWeb.Alerts.Count; i++)
                            {
                                AttachAlerts(i, currWeb, alertName, alertColl);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < currWeb.Alerts.Count; i++)
                        {
                            AttachAlerts(i, currWeb, alertName, alertColl);
                        }
                    }
                }
                else
                {
                    localLogger.Verbose("list '{0}' has no alert template", this.List.Title);
                    for (int i = 0; i < currWeb.Alerts.Count; i++)
                    {
                        AttachAlerts(i, currWeb, string.Empty, alertColl);
                    }
                }

                localLogger.Verbose("TryToAttachAlerts() end");
            }
            catch (Exception ex)
            {
                localLogger.Verbose("TryToAttachAlerts() end with errors");
                localLogger.Unexpected(ex.Message);
            }

            return alertSuccess;
        }

        /// <summary>
        /// Mirror of UpdateAlert. For alerts on this list whose template name lacks the suffix, it
        /// switches to the suffixed template when one exists. The alertName argument is overwritten
        /// from the alert before use.
        /// </summary>
        private void AttachAlerts(int index, SPWeb web, string alertName, SPAlertTemplateCollection alertColl)
        {
            SPAlert alert = web.Alerts[index];
            string userName = string.Empty;
            if (alert.User != null)
                userName = alert.User.LoginName;
            if (alert.AlertTemplate != null)
            {
                if (alert.ListID == List.ID)
                {
                    logger.Verbose("----------------  Web '{0}', List '{1}', Alert '{2}', User '{3}' -> template '{4}'  ",
                        alert.List.ParentWebUrl, alert.Title, alert.List.Title, userName, alert.AlertTemplateName);
                    alertName = alert.AlertTemplateName;
                    if (!alertName.EndsWith(SCPSuffix))
                    {
                        alertName += SCPSuffix;
                        SPAlertTemplate alertTemplate = alertColl[alertName];
                        if (alertTemplate != null)
                        {
                            alert.AlertTemplate = alertTemplate;
                            try
                            {
                                alert.Update();
                                logger.Verbose("Template:'{0}' was succesfuly attached to alert '{1}'.", alert.AlertTemplate, alert.Title);
                            }
                            catch (Exception ex)
                            {
                                logger.Unexpected("SCP Pro Alerts Functionality will not work for one or more alerts. Could not attached alert template '{0}' to alert {1}",
                                        alertName, alert.Title);
                                logger.Unexpected(ex.Message);
                            }
                        }
                        else
                        {
                            logger.Unexpected("SCP Pro Alerts Functionality will not work for one or more alerts. Could not attached alert template '{0}' to alert {1}", alertName, alert.Title);
                            logger.Unexpected("Colud not found SharePoint Alert template '{0}'", alertName);
                        }
                    }
                }
            }
            else
            {
                logger.Medium("----------------  Web '{0}', List '{1}', Alert '{2}', User '{3}' has no template ",
                    alert.List.ParentWeb.Url, alert.List.Title, alert.Title, userName);
            }
        }

        /// <summary>
        /// Recreates SCP xml file and updates cache. On elevated privilages.
        /// </summary>
        /// <param name="force"></param>
        public void Synchronize(bool force)
        {
            bool workBoxFieldsChanged;

            SPSecurity.CodeToRunElevated elevatedHandler = null;

            workBoxFieldsChanged = false;

            // || short-circuits: when removals are found, SynchronizeChangesInListContentType does
            // not run in this call, so additions and WorkBox_ changes wait for a later
            // Synchronize.
            if (this.SynchronizeLastContentTypeRemovedFromList() || this.SynchronizeChangesInListContentType(out workBoxFieldsChanged))
            {

                ///
                /// recreate configuration
                /// 

                if (this.contentTypeConfiguration.List == System.Guid.Empty)
                {
                    // An empty list GUID in the configuration is filled from this manager's list
                    // before saving.
                    this.contentTypeConfiguration.List = this.CurrentListID;
                }
                this.SaveConfiguration(this.contentTypeConfiguration, Web);

            }
            else if (workBoxFieldsChanged)
            {

                if (this.contentTypeConfiguration.List == System.Guid.Empty) { this.contentTypeConfiguration.List = this.CurrentListID; }

                this.SaveConfiguration(this.contentTypeConfiguration, Web);

            }
            else if (this.contentTypeConfiguration.List == System.Guid.Empty)
            {

                this.contentTypeConfiguration.List = this.CurrentListID;
                this.SaveConfiguration(this.contentTypeConfiguration, Web);
            }
            else if (force)
            {
                // force saves even with no changes, which also restamps LastModified and refreshes
                // the cache.
                this.SaveConfiguration(this.contentTypeConfiguration, Web);
            }


            if (this.List != null)
            {
                if (elevatedHandler == null)
                {
                    elevatedHandler = () =>
                    {
                        using (SPSite site = new SPSite(Web.Site.ID))
                        {
                            using (SPWeb web = site.OpenWeb(Web.ID))
                            {
                                web.AllowUnsafeUpdates = true;
                                // IsScpOn probes the marker through the manager's own Web, while
                                // the alert changes use the elevated web opened here.
                                if (this.IsScpOn(false))
                                {
                                    TryToAttachAlerts(web);
                                }
                                else
                                {
                                    TryToDettachAlerts(web);

                                }

                                web.AllowUnsafeUpdates = false;
                                web.Dispose();
                            }
                            site.Dispose();
                        }
                    };
                }

                SPSecurity.RunWithElevatedPrivileges(elevatedHandler); 
            }
        }

        /// <summary>
        /// Returns internal names of fields the user lacks the requested permission on, across
        /// available configured content types, with special field groups expanded and every name
        /// prefixed. null, not an empty list, means the user is exempt. A null spUser denies every
        /// configured field because the permission test is skipped.
        /// </summary>
        public List<string> GetDeniedFields(SPUser spUser, SCPPermissionMode permissionMode, string prefix, bool checkCurrentCT)
        {
            if (spUser != null && DoesIgnoreSCP(spUser))
                return null;

            // Anonymous requests are exempt only when the level is ManageList and the list's
            // anonymous mask grants ManageLists; HttpContext.Current.User must exist.
            if (!(HttpContext.Current.User.Identity.IsAuthenticated) && this.DoesIgnoreSCP(null))
                return null;


            List<string> listFieldNames = new List<string>();
            foreach (ContentType ct in this.ContentTypes)
            {
                logger.Verbose(" ------------- Content type: {0} -----------------", ct.Name);

                if (!ct.Available)
                    logger.Verbose("Skipped -> not avaliable");
                else
                {
                    // With checkCurrentCT and a selected ContentType, only that content type is
                    // examined.
                    if (checkCurrentCT == true && this.ContentType != null && !this.ContentType.Id.Equals(ct.Id)) continue;


                    bool isDocSet = false;
                    if (ct.Id.StartsWith(ContentTypeManager.DocumentSetContentType))
                    {
                        // isDocSet is true only for document-set-derived content types on lists
                        // that are not document libraries.
                        if (this.List.BaseType != SPBaseType.DocumentLibrary)
                        {
                            isDocSet = true;
                            /// is not doc library
                        }
                    }
                    foreach (Field field in ct.Fields)
                    {
                        if (spUser == null || !this.HasPermission(spUser, permissionMode, field))
                        {
                            string otherFieldName = field.InternalName;

                            // For those content types, a denied field from the FileLeafRef group
                            // adds the title group to the denied names instead.
                            if (isDocSet && ContentTypeManager.IsFileLeafRefField(otherFieldName))
                            {
                                /// Hide Field FileLeafRef (value on configuration must be on title for SCP Doc Set to be hided (for NewMenu overide)
                                listFieldNames.InsertRange(0, GlobalConstants.TITLE_FIELDS);
                            }
                            else if (!listFieldNames.Contains(otherFieldName))
                            {
                                /// Only adding any Internal name once 
                                /// to have the Title visible and FileLeafRef hidden at the same time. (Table.js dissallowedList call ok, trying to fix jquery.csomFields.js input call where there are not CreatedInfo and Title(for folder) label) LinkFilenameNoColumn
                                if (ContentTypeManager.IsTitleField(otherFieldName))
                                {
                                    // Group names are inserted at the front and plain fields
                                    // appended. For example, denied Title and Foo give the
                                    // TITLE_FIELDS entries followed by "Foo". The Contains check
                                    // only covers names added individually.
                                    listFieldNames.InsertRange(0, GlobalConstants.TITLE_FIELDS);
                                    //Updated for MenuNew disable and overide
                                }
                                else if (ContentTypeManager.IsFileLeafRefField(otherFieldName))
                                {
                                    listFieldNames.InsertRange(0, GlobalConstants.ITEM_ACTION_MENU_FIELDS);
                                }
                                else if (ContentTypeManager.IsCreatedInfoField(otherFieldName))
                                {
                                    listFieldNames.InsertRange(0, GlobalConstants.HIDDEN_FIELDS);
                                    //we put CreatedInfoField (created at modified at for the MenuNew)
                                }
                                else
                                {
                                    listFieldNames.Add(otherFieldName);
                                }
                            }
                        }

                    }
                }
            }

            // The array form lets UpdateArrayPrefix edit in place; for example, prefix "x" turns
            // ["Title"] into ["xTitle"], and a null or empty prefix keeps names unchanged.
            string[] array = listFieldNames.ToArray();
            UpdateArrayPrefix(array, prefix);
            return new List<String>(array);
        }

        /// <summary>
        /// Turning on is unconditional. Turning off is refused while any configured content type is
        /// still Available; Enabled is then set to true, which recreates the marker if it is
        /// missing.
        /// </summary>
        public void SetEnabled(bool available)
        {
            if (available)
            {
                this.Enabled = true;
                return;
            }

            foreach (ContentType ct in this.contentTypeConfiguration.ContentTypes)
            {
                if (ct.Available)
                {
                    this.Enabled = true;
                    return;
                }
            }


            this.Enabled = false;
        }

        /// <summary>
        /// Display mode accepts either display or edit rights, Edit mode needs edit rights, and any
        /// other mode gives false.
        /// </summary>
        private bool HasPermission(SPUser user, SCPPermissionMode permissionMode, Field field)
        {
            if (permissionMode == SCPPermissionMode.Display)
            {
                if (this.Display(user, field) || this.Edit(user, field))
                    return true;
            }

            if (permissionMode == SCPPermissionMode.Edit && this.Edit(user, field))
                return true;

            return false;
        }

        /// <summary>
        /// Removes configured content types that the list no longer has and configured fields no
        /// longer in the list's field collection. Returns true if anything was removed.
        /// </summary>
        private bool SynchronizeLastContentTypeRemovedFromList()
        {
            bool removedWholeList = false;
            var remove = new List<ContentType>();
            foreach (ContentType ct in this.contentTypeConfiguration.ContentTypes)
            {
                SPContentType sPContent = null;
                try
                {
                    // A malformed ID throws and is logged, while a missing one gives null; either
                    // way the content type is dropped.
                    sPContent = this.List.ContentTypes[new SPContentTypeId(ct.Id)];
                }
                catch (Exception ex) //if content type is not in list null is returned
                {
                    sPContent = null;

                    logger.Unexpected("ContentType '{0} (GUID:[{1}])' does not exists for list '{2}'", ex, ct.Name, ct.Id, List.Title);
                }

                if (sPContent == null)
                {
                    removedWholeList = true;
                    remove.Add(ct); //I can not modify the collection while iterate over
                }
                else
                {
                    var fieldsToRemove = new List<Field>();
                    foreach (Field field in ct.Fields)
                    {
                        // Searches the list's field collection, so a field removed from the
                        // content type but still on the list stays configured.
                        SPField spField = GetFieldById(List.Fields, field.Id);
                        //check for removed field;
                        if (spField == null)
                        {
                            fieldsToRemove.Add(field);
                            removedWholeList = true;
                        }
                    }
                    if (fieldsToRemove.Count > 0)
                    {
                        var fields = new List<Field>(ct.Fields);
                        foreach (Field field in fieldsToRemove)
                        {
                            fields.Remove(field);
                        }
                        // The array is rebuilt after the loop because it cannot be changed while
                        // being enumerated.
                        ct.Fields = fields.ToArray();
                    }
                }
            }
            if (remove.Count > 0)
            {
                var list = new List<ContentType>(this.contentTypeConfiguration.ContentTypes);
                foreach (ContentType ct in remove)
                {
                    list.Remove(ct);
                }
                this.contentTypeConfiguration.ContentTypes = list.ToArray();
            }
            return removedWholeList;
        }

        /// <summary>
        /// Walks the list's content types. A configured one gains list fields that are neither
        /// hidden nor configured, gains Attachments when it is item-derived but not a document or
        /// folder type, and has its WorkBox_ fields forced to read-only. An unconfigured one gets a
        /// new ContentType entry. Returns true when entries or fields were added; changeSth reports
        /// WorkBox_ permission changes.
        /// </summary>
        private bool SynchronizeChangesInListContentType(out bool changeSth)
        {
            changeSth = false;
            bool recreateConfig = false;
            var remove = new List<ContentType>();

            foreach (SPContentType list_ct in this.List.ContentTypes)
            {
                // Looked up by the full ID string; null means the list has a content type the
                // configuration lacks.
                var type = this.GetContentType(list_ct.Id.ToString());

                /// Internal Use: (hide all th enew fields from worbox) debug only
                /// Is here to hide all the listfields , the primarly for Work Box columns
                if (type != null)
                {
                    var added_fields = new List<Field>();
                    foreach (SPField list_field in list_ct.Fields)
                    {

                        Field field = Field.Get(type.Fields, list_field.Id);
                        // Hidden and already configured fields are not added; only configured ones
                        // can reach the WorkBox_ step below.
                        if (FieldDisabled(list_field) || field != null)
                        {

                            if (field != null && field.InternalName.StartsWith("WorkBox_"))
                            {
                                // Happens once per field: after ReadOnly is set, later runs skip
                                // it.
                                if (field.ReadOnly == false)
                                {
                                    try
                                    {
                                        // Existing Edit members are folded into Display so those
                                        // users can still see the field, then Edit becomes the
                                        // list's role assignments. For example, Edit {A} with
                                        // Display {B} becomes Display {A, B}. When both are null,
                                        // Display gets the list's role assignments.
                                        field.ReadOnly = true;

                                        ///
                                        /// Not to brake the desing: copy display to edid permissions
                                        /// 
                                        if (field.Display == null)
                                        {
                                            if (field.Edit != null)
                                                field.Display = field.Edit;
                                            else
                                                field.Display = new Permission(this.List.RoleAssignments);
                                        }
                                        else
                                        {
                                            if (field.Edit != null)
                                            {
                                                var permissions = new List<RoleAssignment>();
                                                if (field.Edit.Members != null)
                                                    permissions.AddRange(field.Edit.Members);
                                                if (field.Display.Members != null)
                                                    permissions.AddRange(field.Display.Members);
                                                if (permissions.Count > 0)
                                                {
                                                    field.Display = new Permission(permissions.ToArray());
                                                }
                                                else
                                                {
                                                    field.Display = new Permission(this.List.RoleAssignments);
                                                }
                                            }
                                        }
                                        field.Edit = new Permission(this.List.RoleAssignments);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Unexpected("Error during changing permission for workbox Column {0}", ex, field.InternalName);
                                        // On failure both permissions fall back to the list's role
                                        // assignments.
                                        field.Display = new Permission(this.List.RoleAssignments);
                                        field.Edit = new Permission(this.List.RoleAssignments);
                                    }
                                    changeSth = true;
                                }
                            }

                            continue;


                        }
                        // The new field copies list permissions according to the content type's
                        // CopyListPermissions.
                        added_fields.Add(new Field(list_field, this.List, type.CopyListPermissions));
                        recreateConfig = true;
                    }
                    // Attachments is handled apart from the content type's own fields and added
                    // for item-derived, non-document, non-folder types when it is not yet
                    // configured.
                    if (list_ct.Id.IsChildOf(SPBuiltInContentTypeId.Item) && !list_ct.Id.IsChildOf(SPBuiltInContentTypeId.Document) && !list_ct.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
                    {
                        SPField attachments = null;
                        try
                        {
                            attachments = this.List.Fields.GetFieldByInternalName("Attachments");
                        }
                        catch (Exception)
                        {
                            logger.Unexpected("IsNewAdded method -> Field {0} doesn't not exist on list {1}", this.List.Title);
                        }
                        if (attachments != null)
                        {
                            var DocSet = Field.Get(type.Fields, attachments.Id);
                            if (DocSet == null)
                            {
                                added_fields.Add(new Field(attachments, this.List, type.CopyListPermissions));
                                recreateConfig = true;
                            }
                        }
                    }
                    if (added_fields.Count > 0)
                    {
                        var fields = new List<Field>(type.Fields);
                        fields.AddRange(added_fields);
                        type.Fields = fields.ToArray();
                    }
                }
                else
                {
                    // New entries are built with on and appended after the loop, because the
                    // configuration's array is replaced rather than modified in place.
                    remove.Add(new ContentType(list_ct, this.on));
                    recreateConfig = true;
                }
            }

            if (remove.Count > 0)
            {
                var list = new List<ContentType>(this.contentTypeConfiguration.ContentTypes);
                list.AddRange(remove);
                this.contentTypeConfiguration.ContentTypes = list.ToArray();
            }


            return recreateConfig;
        }

        #endregion

        #region Private static methods
        /// <summary>
        /// Deserialize ContentTypeConfiguration
        /// </summary>
        /// <param name="stream">Memory stream to deserialize.</param>
        internal static ContentTypeConfiguration Deserialize(Stream stream)
        {
            // Reads the same type that Serialize writes, so files saved by SaveConfiguration load
            // back here; exceptions reach the caller.
            XmlSerializer xs = new XmlSerializer(typeof(ContentTypeConfiguration ));
            return (ContentTypeConfiguration)xs.Deserialize(stream);
        }

        /// <summary>
        /// Serialize ContentTypeConfiguration
        /// </summary>
        /// <param name="stream">Stream to serialize into.</param>
        /// <param name="configuration">Content Type Configuration object.</param>
        private static void Serialize(Stream stream, ContentTypeConfiguration configuration)
        {
            // Writes the configuration as XML into the caller's stream, leaving the stream's
            // position at its end.
            XmlSerializer xs = new XmlSerializer(typeof(ContentTypeConfiguration));
            xs.Serialize(stream, configuration);
        }

        /// <summary>
        /// Document libraries keep the files in the "Forms" subfolder and other lists in the root
        /// folder. If the Forms lookup throws ArgumentException, a library uses its first
        /// subfolder, or the root folder when there are none.
        /// </summary>
        private static SPFolder GetDataFolder(SPList list)
        {
            try
            {
                if (list.BaseType == SPBaseType.DocumentLibrary)
                {
                    return list.RootFolder.SubFolders["Forms"];
                }
                else
                {
                    return list.RootFolder;
                }
            }
            catch (ArgumentException)
            {
                if (list.BaseType == SPBaseType.DocumentLibrary && list.RootFolder.SubFolders.Count > 0)
                {
                    return list.RootFolder.SubFolders[0];
                }
                else
                {
                    return list.RootFolder;
                }
            }
        }

        /// <summary>
        /// Linear search that returns null for an unknown ID instead of throwing like the
        /// collection's GUID indexer.
        /// </summary>
        private static SPField GetFieldById(SPFieldCollection spFieldCollection, Guid id)
        {
            foreach (SPField spField in spFieldCollection)
            {
                if (spField.Id == id)
                    return spField;
            }

            return null;
        }

        /// <summary>
        /// Exact, case-sensitive comparison; a null or empty array gives false.
        /// </summary>
        private static bool IsInArray(string[] array, string value)
        {
            if (array == null || array.Length == 0)
                return false;

            foreach (string item in array)
            {
                if (value == item)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive title match over every list in the web; the first match wins, and null
        /// means no match.
        /// </summary>
        private static SPList GetSPList(SPListCollection lists, string listName)
        {
            foreach (SPList spList in lists)
            {
                if (String.Compare(spList.Title, listName, true) == 0)
                    return spList;
            }

            return null;
        }

        #endregion

        private static SCPLogger logger = new SCPLogger("ContentTypeManager");

        /// <summary>
        /// Decides whether a user bypasses column protection according to the configuration's
        /// IgnoreSCPLevel. ManageList exempts users with ManageLists on the list, with anonymous
        /// users judged by the list's anonymous mask. SiteAdmin exempts site collection
        /// administrators, and any other level exempts nobody. Requires a loaded configuration.
        /// </summary>
        public bool DoesIgnoreSCP(SPUser user)
        {
            switch (this.contentTypeConfiguration.IgnoreSCPLevel)
            {
                case Business.IgnoreSCPLevel.ManageList:
                    // For a null user only the ManageLists bit of the anonymous mask is compared;
                    // for example, a mask with ManageLists plus other bits still gives true.
                    if (user == null)
                        if ((this.List.AnonymousPermMask64 & SPBasePermissions.ManageLists) == SPBasePermissions.ManageLists)
                            return true;
                        else
                            return false;

                    // For the context's current user the single-argument check is used, and other
                    // users go through the overload taking an SPUser; either way SPContext.Current
                    // must be available, which FakeSPContext provides outside requests.
                    if (user.ID.Equals(Microsoft.SharePoint.SPContext.Current.Web.CurrentUser.ID))
                        return this.List.DoesUserHavePermissions(SPBasePermissions.ManageLists);
                    return this.List.DoesUserHavePermissions(user, SPBasePermissions.ManageLists);

                case Business.IgnoreSCPLevel.SiteAdmin:
                    if (user == null)
                        return false;

                    // A null user is never exempt at this level.
                    return user.IsSiteAdmin;

                default:
                    return false;
            }
        }
    }
}
