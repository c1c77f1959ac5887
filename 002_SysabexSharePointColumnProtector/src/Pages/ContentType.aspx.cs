/*
 * Shows and saves the per-column permission settings of one content type in one SharePoint list,
 * both chosen by IDs read from the request. Page_Load resolves the list and sends users without
 * ManageLists permission to the access-denied page; only permitted users get the repeater's
 * ItemDataBound handler. On the first render, OnPreRender loads and synchronizes a
 * ContentTypeManager and binds its column permissions to the repeater, where each header or data
 * row is a ColumnPermissionItem control. OnPreRenderComplete gathers every row's people-editor
 * textbox client IDs into three hidden fields. BtnOk_Click reads the rows back into
 * ColumnPermission objects, saves them through the manager and may redirect to the Source address.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.UserControls;
using Sysabex.SharePointColumnProtectorPro.Resources;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Common = Sysabex.SharePointColumnProtectorPro.Common;


namespace Sysabex.SharePointColumnProtectorPro.Pages
{
	public class ContentType : LayoutsPageBase
	{
		/// <summary>
		/// Set in Page_Load from the list ID in the request; OnPreRender looks the list up again
		/// rather than reading this field.
		/// </summary>
		protected SPList list;
		private Guid _fListID;
        private String _fContentTypeID;
        Common.SCPLogger logger = new Common.SCPLogger("ContentType Page");

        /// <summary>
        /// Cached trial result: null until Valid is first read, so Trial.Expired runs at most once
        /// per request.
        /// </summary>
        private Boolean? _fValid = null;

        protected EncodedLiteral litPageTopTitle;
        protected EncodedLiteral litPageTitle;
        protected EncodedLiteral litPageShortDesc;
        protected EncodedLiteral litPageSectionTitle;
        protected EncodedLiteral litPageDesc;
        protected UserControls.ColumnPermissionItem ColumnPermissionItemHeader;
        protected UserControls.ColumnPermissionItem ColumnPermissionItem;
        protected System.Web.UI.WebControls.Repeater repColumns;
        protected System.Web.UI.WebControls.HiddenField hidEditorClientIDItems;
        protected System.Web.UI.WebControls.HiddenField hidDisplayClientIDItems;
        protected System.Web.UI.WebControls.HiddenField hidDenyClientIDItems;
        protected System.Web.UI.WebControls.Button btnOk;

        private Boolean Valid
        {
            get
            {
                if (!(_fValid.HasValue)) _fValid = !Business.Trial.Expired(Page);
                return _fValid.Value;
            }
        }



		protected void Page_Load(object sender, EventArgs e)
		{
			// Stays false if any step in the try throws, so an unresolvable list or content type
			// ID ends in the access-denied redirect, not a broken page.
			bool canManageList = false;
			try
            {
                _fListID = Business.UrlHelper.GetListID(Request);
                _fContentTypeID = Business.UrlHelper.GetContentTypeID(Request);
                list = Web.Lists[_fListID];
                canManageList = list.DoesUserHavePermissions(SPBasePermissions.ManageLists);
                if (canManageList)
                {
                    // The repeater binds each row before raising ItemDataBound, so a row's
                    // ColumnPermissionItem.DataBind first runs with no ColumnPermission; this
                    // handler supplies the data and binds the row again.
                    repColumns.ItemDataBound += new RepeaterItemEventHandler(repColumns_ItemDataBound);
                }
			}
            catch (Exception ex)
            {
                logger.Unexpected("Page Load error:", ex);
            }
            if (!canManageList)
            {
                // Kept outside the try so the catch-all handler above cannot intercept the
                // redirect.
                SPUtility.Redirect("AccessDenied.aspx", SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage, Context);
            }
		}

		

		protected override void OnPreRender(EventArgs e)
		{
            try
            {
                base.OnPreRender(e);
                litPageShortDesc.Text = Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_litPageShortDesc;
                // _fContentTypeID must parse as an SPContentTypeId and exist on the list;
                // otherwise the outer catch logs the error and the rest of pre-render, including
                // binding, is skipped.
                string title = String.Format(Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_litPageTitle, Web.Lists[_fListID].ContentTypes[new SPContentTypeId(_fContentTypeID)].Name);
                litPageTitle.Text = title;
                litPageTopTitle.Text = title;
                // On postback the repeater rebuilds its rows from view state, so they keep the
                // user's entries instead of being rebound from the stored configuration.
                if (IsPostBack) return;

                ContentTypeManager oContentTypeManager = new ContentTypeManager(Web, _fListID);
                // The manager's own permission check is switched off; access was already limited
                // to ManageLists users in Page_Load.
                oContentTypeManager.CheckUserPermissions = false;
                // A load or synchronization failure is only logged; binding still goes ahead with
                // whatever Get returns.
                try
                {
                    oContentTypeManager.LoadConfiguration();
                    oContentTypeManager.Synchronize(false);
                }
                catch (Exception ex)
                {
                    logger.Unexpected("ContentTypeManager synchronization failed" + ex.Message);
                }

                // Each ColumnPermission returned for this content type becomes one Item or
                // AlternatingItem row, in the order returned.
                this.repColumns.DataSource = oContentTypeManager.Get(_fContentTypeID);
                this.repColumns.DataBind();
                
            }
            catch (Exception ex)
            {
                logger.Unexpected("On Pre Render error:", ex);
            }


		}

		protected override void OnPreRenderComplete(EventArgs e)
		{
            try
            {
                base.OnPreRenderComplete(e);
                // Cleared on every render so IDs are not appended again to values that came back
                // with the postback.
                hidEditorClientIDItems.Value = string.Empty;
                hidDisplayClientIDItems.Value = string.Empty;
                hidDenyClientIDItems.Value = string.Empty;

                UserControls.ColumnPermissionItem userControl;
                // Every ID is prefixed with ";#", so two rows give ";#idA;#idB", starting with the
                // separator. Header, footer and separator rows match no case and add nothing.
                foreach(RepeaterItem item in repColumns.Items)
                {
                    switch (item.ItemType)
                    {
                        case ListItemType.Item:
                            userControl = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionItem");
                            hidEditorClientIDItems.Value += ";#" + userControl.EditItemTextBoxClientID;
                            hidDisplayClientIDItems.Value += ";#" + userControl.DispItemTextBoxClientID;
                            hidDenyClientIDItems.Value += ";#" + userControl.DenyItemTextBoxClientID;
                            break;
                        case ListItemType.AlternatingItem:
                            // Alternating rows host the control under a different ID and expose
                            // their textboxes through the alternating-item properties.
                            userControl = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionAlternatingItem");
                            hidEditorClientIDItems.Value += ";#" + userControl.EditAlternatingItemTextBoxClientID;
                            hidDisplayClientIDItems.Value += ";#" + userControl.DispAlternatingItemTextBoxClientID;
                            hidDenyClientIDItems.Value += ";#" + userControl.DenyAlternatingItemTextBoxClientID;
                            break;
                    }
                }
                // OK is disabled once the trial has expired, and also when anything above throws.
                btnOk.Enabled = Valid;
            }
            catch (Exception ex)
            {
                logger.Unexpected("OnPreRenderComplete error:", ex);
                btnOk.Enabled = false;
            }

		}

        protected void BtnOk_Click(object o, EventArgs e)
        {
            try
            {
                // Page validation failed, so nothing is saved and the page re-renders with the
                // entered values.
                if (!(IsValid)) return;
                List<ColumnPermission> oColumnPermission = new List<ColumnPermission>();
                UserControls.ColumnPermissionItem userControl;
                foreach (RepeaterItem item in repColumns.Items)
                {
                    userControl = null;
                    switch (item.ItemType)
                    {
                        case ListItemType.Item:
                            userControl = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionItem");
                            break;
                        case ListItemType.AlternatingItem:
                            userControl = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionAlternatingItem");
                            break;
                    }
                    // Rows whose type is neither Item nor AlternatingItem leave userControl null
                    // and are skipped.
                    if (userControl != null)
                    {
                        // The row's values come from its hidden fields and people editors, which
                        // hold the posted data because ColumnPermission itself is not kept across
                        // postbacks.
                        ColumnPermission oItem = new ColumnPermission(userControl.ColumnName, userControl.ColumnId, userControl.CommaSeparatedEditValue, userControl.CommaSeparatedDispValue, userControl.CommaSeparatedDenyValue, userControl.ReadOnly, -1);
                        oColumnPermission.Add(oItem);
                    }
                }

                ContentTypeManager oContentTypeManager = new ContentTypeManager(Web, _fListID);
                oContentTypeManager.CheckUserPermissions = false;
                oContentTypeManager.LoadConfiguration();
                oContentTypeManager.Update(oColumnPermission, _fContentTypeID);
                string source = Request.QueryString["Source"];
                Uri target;
                // The redirect happens only when Source resolves, relative to the current URL, to
                // an http or https address on the same host. A relative path resolves onto the
                // current host and passes; an absolute address on another host fails, and the page
                // simply re-renders after saving.
                if (source != null
                    && Uri.TryCreate(Request.Url, source, out target)
                    && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                    && String.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase))
                {
                    Response.Redirect(target.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                logger.Unexpected("Ok button Click error: ", ex);
                // Response.Redirect ends the request by throwing ThreadAbortException, which lands
                // here; it is logged, but it must not turn a completed save into the error page.
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    SPUtility.TransferToErrorPage("The column permissions could not be saved.");
                }
            }
        }

        /// <summary>
        /// The header row receives a ColumnPermission holding only the header label, the localized
        /// column headings, and the client IDs of the page's three hidden fields. Its set-all
        /// editors use these to reach every row's textboxes. Data rows simply receive their bound
        /// ColumnPermission.
        /// </summary>
        private void repColumns_ItemDataBound(Object sender, RepeaterItemEventArgs e)
        {
            try
            {
                Sysabex.SharePointColumnProtectorPro.UserControls.ColumnPermissionItem columnPermissionItem = null;
                RepeaterItem item = e.Item;
                ColumnPermission oItem = null;

                switch (item.ItemType)
                {
                    case ListItemType.Header:
                        columnPermissionItem = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionItemHeader");
                        oItem = new ColumnPermission(Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_ColumnNameHeader);
                        columnPermissionItem.EditHeader = Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_EditHeader;
                        columnPermissionItem.DispHeader = Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_DispHeader;
                        columnPermissionItem.DisAllowHeader = Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_DisAllowHeader;
                        columnPermissionItem.SetAllHeader = Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_SetAllHeader;

                        columnPermissionItem.SetAllDescription = String.Format(Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_SetAllDescription, Sysabex_SharepointColumnProtectorPro.FMPeopleEditor_LinkSetAllText);

                        columnPermissionItem.EditorClientIDItems = hidEditorClientIDItems.ClientID;
                        columnPermissionItem.DisplayClientIDItems = hidDisplayClientIDItems.ClientID;
                        columnPermissionItem.DenyClientIDItems = hidDenyClientIDItems.ClientID;

                        break;
                    case ListItemType.Item:
                        columnPermissionItem = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionItem");
                        oItem = (ColumnPermission)e.Item.DataItem;
                        break;
                    case ListItemType.AlternatingItem:
                        columnPermissionItem = (UserControls.ColumnPermissionItem)item.FindControl("ColumnPermissionAlternatingItem");
                        oItem = (ColumnPermission)e.Item.DataItem;
                        break;
                }

                // Footer and separator rows have no permission control and are left as created.
                if (columnPermissionItem == null) return;
                columnPermissionItem.ColumnPermission = oItem;
                columnPermissionItem.DataBind();
            }
            catch (Exception ex)
            {
                logger.Unexpected("ItemDataBound error:", ex);
            }
        }
	}
}
