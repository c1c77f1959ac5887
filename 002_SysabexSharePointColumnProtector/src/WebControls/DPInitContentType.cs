/*
 * Shows or hides the content type selector on a list form according to the current user's rights
 * to the ContentType field. OnPreRender first requires the feature and enabled content types on
 * the list, and for a workbox item it also requires WBFieldPermissions consent on display or edit
 * forms. It then resolves the content type id, checks the ContentTypeManager state and trial
 * expiry, requires an authenticated user, loads the configuration and sets visibility from the
 * edit and display rights. The InitContentType child created in CreateChildControls is the control
 * whose visibility changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using Sysabex.SharePointColumnProtectorPro.Common;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.Caching;
using System.Web;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    public sealed class DPInitContentType : FormComponent
    {
        /// <summary>
        /// This key is shared with DPFormComponent, so both components use the same cached
        /// licensing result.
        /// </summary>
        private const string IsSCPInstalledCacheKey = "IsSCPInstalledCacheKey";
        private static SCPLogger logger = new SCPLogger("DPInitContentType");

        private bool isSCPInstalled;

        private InitContentType form;
        private Cache currentCache;
        public Cache CurrentCache
        {
            get
            {
                if (this.currentCache == null)
                {
                    this.currentCache = HttpContext.Current.Cache;
                }
                return this.currentCache;
            }
        }
        /// <summary>
        /// Installation is computed once per cache entry lifetime; a failing licensing lookup is
        /// swallowed and cached as false.
        /// </summary>
        private bool IsSCPInstalled
        {
            get
            {
                if (this.CurrentCache[IsSCPInstalledCacheKey] == null)
                {
                    bool bRtn = false;
                    try
                    {
                        bRtn = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
                    }
                    catch
                    {
                    }
                    this.CurrentCache.Insert(IsSCPInstalledCacheKey, bRtn);
                    return bRtn;
                }
                else
                {
                    return (bool)this.CurrentCache[IsSCPInstalledCacheKey];
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.form = new InitContentType();
            this.Controls.Add(this.form);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (FeatureHelper.ScpFeatureActivated(SPContext.Current) == false)
            {
                return;
            }

            // Lists without content types never show the selector.
            if (this.List.ContentTypesEnabled == false)
            {
                this.form.Visible = false;
                return;
            }

            SPUser user = SPContext.Current.Web.CurrentUser;
            SPField contentTypeField = this.List.Fields.GetFieldByInternalName("ContentType");
            WBFieldPermissions Permissions = new WBFieldPermissions(this.ListItem);
            // Workbox rules apply only when the item is a workbox; otherwise they are skipped and
            // the later checks decide.
            if (Permissions != null && Permissions.IsWorkBox == true)
            {
                if (SPContext.Current.FormContext.FormMode == SPControlMode.Display && Permissions.IsListFieldDisplayAllowed(contentTypeField.InternalName) == false)
                {
                    this.form.Visible = false;
                    return;
                }
                else if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit && Permissions.IsListFieldEditAllowed(contentTypeField.InternalName) == false)
                {
                    this.form.Visible = false;
                    return;
                }
            }

            string contentTypeId;
            // A ContentTypeID in the query string takes precedence over the item's type, and the
            // list's first content type is the last fallback.
            if (this.Page.Request.QueryString["ContentTypeID"] == null)
            {
                if (this.ListItem.ContentType == null)
                {
                    contentTypeId = this.List.ContentTypes[0].Id.ToString();
                }
                else
                {
                    contentTypeId = this.ListItem.ContentType.Id.ToString();
                }
            }
            else
            {
                contentTypeId = this.Page.Request.QueryString["ContentTypeID"];
            }

            ContentTypeManager ctManager = new ContentTypeManager(this.Web, this.ListId, contentTypeId);

            // When protection is not in force, expiry or a missing configuration is logged and the
            // selector keeps its current visibility.
            if (ctManager.Enabled == false || ctManager.Exists == false || ctManager.ContentTypeAvailable == false || Trial.Expired())
            {
                if (Trial.Expired())
                {
                    logger.High("SCP Pro license is expired.");
                }
                if (ctManager.Enabled == false || ctManager.Exists == false)
                {
                    logger.High("SCP Pro configuration file does not exists for current list.");
                }
                return;
            }

            if (ctManager.ContentType.Available == false)
            {
                return;
            }

            // Anonymous visitors never see the selector.
            if (!HttpContext.Current.User.Identity.IsAuthenticated)
            {
                this.form.Visible = false;
                return;
            }
            ctManager.LoadConfiguration();

            // An edit right shows the selector in any mode, while a display right alone counts
            // only on display forms, so new and edit forms need the edit right.
            if (ctManager.Edit(contentTypeField, user) || (SPContext.Current.FormContext.FormMode == SPControlMode.Display && ctManager.Display(contentTypeField, user)))
            {
                this.form.Visible = true;
            }
            else
            {
                this.form.Visible = false;
            }
        }
    }
}
