/*
 * Wraps the created and modified information of a list form and shows it only to users allowed to
 * see the Created column. CreateChildControls adds an inner CreatedModifiedInfo control, and
 * OnPreRender later sets that control's visibility. When the feature is inactive, or the list's
 * settings do not apply, the inner control keeps its default state. Anonymous users get it hidden.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using Sysabex.SharePointColumnProtectorPro.Business;
using System.Web.Caching;
using System.Web.Security;
using Sysabex.SharePointColumnProtectorPro.Common;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    /// <summary>
    /// DPCreatedModifiedInfo
    /// </summary>

    public sealed class DPCreatedModifiedInfo : FormComponent
    {
        /// <summary>
        /// Backs this class's own Visible property; only the inner control's visibility is set in
        /// this class.
        /// </summary>
        private bool visible;
        private CreatedModifiedInfo createdModifiedControl;

        static SCPLogger logger = new SCPLogger("DPCreatedModifiedInfo");

        #region Basic Properties

        /// <summary>
        /// Gets or sets the visible.
        /// </summary>
        /// <value>The visible.</value>
        public bool Visible
        {
            set
            {
                this.visible = value;
            }

            get
            {
                return this.visible;
            }
        }

        #endregion

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // OnPreRender reads this field, so it depends on CreateChildControls having run before
            // pre-render.
            this.createdModifiedControl = new CreatedModifiedInfo();
            this.Controls.Add(createdModifiedControl);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
                return;

            string contentTypeID = "";

            // An item without a content type is judged by the list's first content type.
            if (this.ListItem.ContentType == null)
                contentTypeID = this.List.ContentTypes[0].Id.ToString();
            else
                contentTypeID = this.ListItem.ContentType.Id.ToString();

            SPUser spUser = SPContext.Current.Web.CurrentUser;

            ContentTypeManager ctManager = new ContentTypeManager(this.Web, this.ListId, contentTypeID);

            if (!ctManager.Enabled || !ctManager.Exists || !ctManager.ContentTypeAvailable || Trial.Expired())
            {
                if (Trial.Expired())
                    logger.High("SCP 2007 license is expired.");

                if (!ctManager.Enabled || !ctManager.Exists)
                    logger.High("SCP configuration file does not exists for current list.");

                return;
            }

            SPField createdField = this.List.Fields[SPBuiltInFieldId.Created];

            if (!HttpContext.Current.User.Identity.IsAuthenticated) 
            {
                this.createdModifiedControl.Visible = false;
                return;
            }

            // Either right on Created is enough: a user who may edit but not display it still sees
            // the information.
            this.createdModifiedControl.Visible = ctManager.Display(createdField, spUser) || ctManager.Edit(createdField, spUser);
        }
    }


}
