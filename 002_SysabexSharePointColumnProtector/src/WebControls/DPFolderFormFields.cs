/*
 * Decides, before rendering, whether the wrapped folder fields control appears on a list form,
 * based on the current user's rights to the FileLeafRef field. OnPreRender applies its checks in a
 * fixed order: feature activation, then WBFieldPermissions on display and edit forms, then the
 * ContentTypeManager state for the fixed content type id 0x0120 plus trial expiry, then
 * authentication, and finally the manager's per-user display and edit rights. Visible reads and
 * writes the child created in CreateChildControls, so it only works after that method has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using Sysabex.SharePointColumnProtectorPro.Common;
using Microsoft.SharePoint;
using System.Security.Principal;
using System.Web;
using Sysabex.SharePointColumnProtectorPro.Business;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    public class DPFolderFormFields : FormComponent
    {
        private FolderFormFields folderformfields;
        private SPUser user;

        /// <summary>
        /// Passes through to the child control, so hiding here hides only the folder fields and not
        /// this component.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.folderformfields.Visible;
            }
            set
            {
                this.folderformfields.Visible = value;
            }
        }
        /// <summary>
        /// Resolved once per instance from the current web and reused by the permission checks.
        /// </summary>
        private SPUser User
        { 
            get
            {
                if (this.user == null)
                {
                    this.user = SPContext.Current.Web.CurrentUser;
                }
                return this.user;
            }
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.folderformfields = new FolderFormFields();
            this.Controls.Add(this.folderformfields);
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.Visible == false)
            {
                return;
            }
            // With the feature off, the child keeps whatever visibility it already had.
            if (FeatureHelper.ScpFeatureActivated(SPContext.Current) == false)
            {
                return;
            }
            
            SPField fileLeadRefField = this.List.Fields.GetFieldByInternalName("FileLeafRef");
            WBFieldPermissions Permissions = new WBFieldPermissions(this.ListItem);

            if (SPContext.Current.FormContext.FormMode == SPControlMode.Display && Permissions.IsListFieldDisplayAllowed(fileLeadRefField.InternalName) == false)
            {
                this.Visible = false;
                return;
            }
            else if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit && Permissions.IsListFieldEditAllowed(fileLeadRefField.InternalName) == false)
            {
                this.Visible = false;
                return;
            }

            ContentTypeManager ctManager = new ContentTypeManager(this.Web, this.ListId, "0x0120");

            // When the configuration is off, missing or unavailable, or the trial has expired,
            // visibility is left untouched and the default rendering stays.
            if (ctManager.Enabled == false || ctManager.Exists == false || ctManager.ContentTypeAvailable == false || Trial.Expired())
            {
                return;
            }

            if (!HttpContext.Current.User.Identity.IsAuthenticated)
            {
                this.Visible = false;
                return;
            }
            // On display forms an edit right also makes the field visible, so a user who may edit
            // but not display still sees it; every other mode requires the edit right.
            if (SPContext.Current.FormContext.FormMode == SPControlMode.Display)
            {
                if (ctManager.Display(fileLeadRefField, this.User) == true)
                {
                    this.Visible = true;
                }
                else
                {
                    this.Visible = ctManager.Edit(fileLeadRefField, this.User);
                }
            }
            else
            {
                this.Visible = ctManager.Edit(fileLeadRefField, this.User);
            }
        }
    }
}
