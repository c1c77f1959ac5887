/*
 * Holds the fixed strings the rest of the code shares: relative URLs under the product's _layouts
 * folder for pages, images, documents and user controls, query-string keys, and SharePoint
 * internal field and content type names. Most URL constants are built at compile time by joining a
 * folder constant with a file name. The field names are also grouped into static arrays so callers
 * can test a field name against a whole set.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using Sysabex.SharePointColumnProtectorPro.Common;
using Microsoft.SharePoint.WebControls;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.SharePoint.WebPartPages;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    public static class GlobalConstants
    {
        /// <summary>
        /// Root folder under _layouts. ADMIN_ASPX_RELATIVE_URL and ContentTypeAspxRelativeUrl
        /// append a page name directly to it, while the image, docs and UserControls constants
        /// below are subfolders of it.
        /// </summary>
        const string CONTROL_TEMPLATES_DIR_RELATIVE_URL = "_layouts/Sysabex.SharePointColumnProtectorPro/";
        const string SCP_IMAGES_DIR_RELATIVE_URL = "_layouts/Sysabex.SharePointColumnProtectorPro/img/";
        internal const string SCP_DOCUMENTS_DIR_RELATIVE_URL = "_layouts/Sysabex.SharePointColumnProtectorPro/docs/";
        const string SCP_USER_CONTROLS_RELATIVE_URL = "_layouts/Sysabex.SharePointColumnProtectorPro/UserControls/";

        const string COLUMN_PERMISSION_CONTROL_NAME = "ColumnPermissionItem.ascx";
        const string ADMIN_ASPX_NAME = "admin.aspx";
        const string CTADMIN_ASPX_NAME = "ContentType.aspx";

        internal const string SCP_COPY_LIST_PERMISSIONS_ID = "CopyListPermissions";
        internal const string SCP_NOT_COPY_LIST_PERMISSIONS_ID = "NotCopyListPermissions";

        internal const string SCP_FEATURE = "SharePoint Column Protector Pro";

        /// <summary>
        /// The icon paths use three different prefixes. This one has none, the "~/" ones are
        /// application-relative, and ADMIN_CHECKALL_SUBJECT_ICON is server-rooted, giving
        /// "/_layouts/Sysabex.SharePointColumnProtectorPro/img/scpCHECKALL.GIF". Callers must
        /// resolve each form accordingly.
        /// </summary>
        internal const string ADMIN_ACTION_ICON = SCP_IMAGES_DIR_RELATIVE_URL + "scp2007MenuAction.gif";
        internal const string ADMIN_DEFAULT_SUBJECT_ICON = "~/" + SCP_IMAGES_DIR_RELATIVE_URL + "scpmemberdl.gif";
        internal const string ADMIN_CHECKALL_SUBJECT_ICON = "/" + SCP_IMAGES_DIR_RELATIVE_URL + "scpCHECKALL.GIF";
        internal const string ADMIN_COPY_PERMISSIONS_ICON = "~/" + SCP_IMAGES_DIR_RELATIVE_URL + "scpCopyPermissions.gif";


        internal const string ADMIN_COL_PERMISSIONS_CONTROL = SCP_USER_CONTROLS_RELATIVE_URL + COLUMN_PERMISSION_CONTROL_NAME;
        internal const string ADMIN_ASPX_RELATIVE_URL = CONTROL_TEMPLATES_DIR_RELATIVE_URL + ADMIN_ASPX_NAME;
        /// <summary>
        /// Unlike the other composed URLs this one is public, so code outside the assembly can
        /// reach the content type page.
        /// </summary>
        public const string ContentTypeAspxRelativeUrl = CONTROL_TEMPLATES_DIR_RELATIVE_URL + CTADMIN_ASPX_NAME;

        /// <summary>
        /// Query-string parameter names read and written by the admin pages.
        /// </summary>
        internal const string QS_LIST = @"List";
        internal const string QS_MODE = @"mode";
        internal const string QS_SOURCE = @"Source";
        internal const string QS_CTID = @"ctId";

        internal const string UPDATE_USER = @"SHAREPOINT\system";
        internal const string CT_ID_UNCHANGED = @"49EBE7F8-555E-48a8-A431-D3190785F261";
        internal const string CT_ID_SCP1 = "fa564e0f-0c70-4ab9-b863-0177e6ddd247";



        internal const string TITLE = @"Title";
        internal const string TITLE_LINK_NO_MENU = @"LinkTitleNoMenu";
        internal const string TITLE_LINK = @"LinkTitle";
        /// <summary>
        /// Repeats the values of the three constants above as literals, so a change to one of them
        /// must be made here as well.
        /// </summary>
        internal static string[] TITLE_FIELDS = { "Title", "LinkTitleNoMenu", "LinkTitle" };
        internal const string CONTENT_TYPE_ID = @"8c06beca-0777-48f7-91c7-6da68bc07b69";
        internal const string SYS_CREATED = @"Created";
        internal const string SYS_MODIFIED = @"Modified";
        internal const string SYS_AUTHOR = @"Author";
        internal const string SYS_EDITOR = @"Editor";
        internal const string SYS_VERSION = @"_UIVersionString";
        /// <summary>
        /// "_x0020_" is SharePoint's encoding of a space inside an internal field name.
        /// </summary>
        internal const string SYS_CREATED_BY = @"Created_x0020_By";
        internal const string SYS_CREATED_DATE = @"Created_x0020_Date";
        internal const string SYS_MODIFIED_BY = @"Modified_x0020_By";
        /// <summary>
        /// Eight names: five taken from the constants above and three literals equal to
        /// SYS_CREATED_BY, SYS_MODIFIED_BY and SYS_CREATED_DATE.
        /// </summary>
        internal static string[] HIDDEN_FIELDS = {SYS_CREATED, SYS_MODIFIED, SYS_AUTHOR, SYS_EDITOR, SYS_VERSION, 
                                                    "Created_x0020_By", "Modified_x0020_By", "Created_x0020_Date"};
        internal const string FS_OBJ_TYPE = @"8553196d-ec8d-4564-9861-3dbe931050c8";
        internal const string FILE_LEAF_REF = @"FileLeafRef";
        internal const string FILE_ATTACHMENT = @"Attachments";
        internal const string FILE_REF = @"FileRef";
        internal const string LINK_FILENAME = @"LinkFilename";
        internal const string LINK_FILENAME_NO_MENU = @"LinkFilenameNoMenu";
        /// <summary>
        /// Four names, mixing literals with FILE_LEAF_REF, equal in value to FILE_REF,
        /// LINK_FILENAME, LINK_FILENAME_NO_MENU and FILE_LEAF_REF.
        /// </summary>
        internal static string[] ITEM_ACTION_MENU_FIELDS = { "FileRef", "LinkFilename", "LinkFilenameNoMenu", FILE_LEAF_REF };
        /// <summary>
        /// SharePoint content type ID prefixes for the document and item base types.
        /// </summary>
        internal const string CTYPE_DOCUMENT = "0x0101";
        internal const string CTYPE_ITEM = "0x01";

        internal const string ATTACHMENT_ROW_SET = @"AttachmentRows";
        internal const string CONTENT_TYPE = @"ContentType";


    }
}
