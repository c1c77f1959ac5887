/*
 * Layouts page that saves the current SCP configuration of one list. OnInit reads the list ID from
 * the request and looks the list up in the current web. Page_Load then requires ManageLists, does
 * nothing on postback, enforces the licence, and hands a ContentTypeManager with user-permission
 * checks turned off to PermissionManager.SaveCurrentConfiguration.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Sysabex.SharePointColumnProtectorPro.Business;


namespace Sysabex.SharePointColumnProtectorPro.Pages
{
    /// <summary>
    /// UnsecuredLayoutsPageBase performs no rights check of its own, so Page_Load checks
    /// ManageLists explicitly.
    /// </summary>
    public class SaveConfiguration : Microsoft.SharePoint.WebControls.UnsecuredLayoutsPageBase
    {
        private Guid listGUID;
        private SPList currentList;

        protected Microsoft.SharePoint.WebControls.EncodedLiteral litPageTopTitle;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral litPageShortDesc;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.listGUID = UrlHelper.GetListID(this.Request);
            // The indexer throws if the current web has no list with this ID, so the page fails
            // before Load.
            this.currentList = this.Web.Lists[this.listGUID];
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!currentList.DoesUserHavePermissions(SPBasePermissions.ManageLists))
            {
                // SPUtility.Redirect ends the response, so users without ManageLists never reach
                // the save below.
                SPUtility.Redirect("AccessDenied.aspx", SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage, this.Context);
            }

            if (this.IsPostBack)
            {
                // The save runs only on the first GET, not on postbacks.
                return;
            }

            // throw an exception if product is not licensed
            SCPLicense.CheckLicense();

            ContentTypeManager mgr = new ContentTypeManager(this.Web, this.listGUID);
            // prevent check user has sufficient permissions, because user might not be a direct SPUser
            mgr.CheckUserPermissions = false;

            PermissionManager.SaveCurrentConfiguration(mgr, this.Page);
        }
    }
}
