/*
 * Applies column permissions to the content type selector on list forms. After the base load, a
 * visible control on a site with the feature active is first checked against IsWorkBox permissions
 * when the item reports IsWorkBox; display and edit forms stop there. Otherwise a
 * ContentTypeManager for the list and content type decides. On display forms the selector is
 * hidden without the display right. On other forms, lacking the edit right drops it to display
 * mode, and lacking the display right as well hides it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using System.Web.Caching;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.Common;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.SharePointColumnProtectorPro.WebControls {
    /// <summary>
    /// DPChangeContentType
    /// </summary>
    public class DPChangeContentType : ChangeContentType
    {
        static SCPLogger logger = new SCPLogger("DPChangeContentType");
      
        #region Funkcie pre zistenie verzie SCP vyuzivajuce caching

        private const string IsSCPInstalledCacheKey = "IsSCPInstalledCacheKey";

        private Cache cache;

        public Cache CurrentCache
        {
            get
            {
                if (cache == null)
                    cache = HttpContext.Current.Cache;

                return cache;
            }
        }

        private bool IsSCPInstalled
        {
            get
            {
                // Shares its cache key with AttachmentsButton, so either control's first lookup
                // fills the entry; this property is not read in this class.
                if (CurrentCache[IsSCPInstalledCacheKey] == null)
                {
                    bool isInstalled = false;

                    try
                    {
                        isInstalled = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
                    }
                    catch { }

                    CurrentCache.Insert(IsSCPInstalledCacheKey, isInstalled);

                    return isInstalled;


                }
                else
                    return (bool)CurrentCache[IsSCPInstalledCacheKey];

            }

        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {

            base.OnLoad(e);

            if (!this.Visible)
                return;

            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
                return;

            SPField spField = this.List.Fields.GetFieldByInternalName("ContentType");

            // IsWorkBox items are governed by WBFieldPermissions for display and edit forms
            // instead of by the ContentTypeManager settings.
            WBFieldPermissions wbPermissions = new WBFieldPermissions(this.ListItem);

            if (wbPermissions != null && wbPermissions.IsWorkBox)
            {
                if (SPContext.Current.FormContext.FormMode == SPControlMode.Display)
                {
                    if (!wbPermissions.IsListFieldDisplayAllowed(spField.InternalName))
                    {
                        this.Visible = false;
                    }
                }
                if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
                {
                    if (!wbPermissions.IsListFieldEditAllowed(spField.InternalName))
                    {

                        // Without the edit right the selector becomes read-only; it is hidden only
                        // when display is denied too.
                        this.ControlMode = SPControlMode.Display;
                        if (!wbPermissions.IsListFieldDisplayAllowed(spField.InternalName))
                        {
                            this.Visible = false;
                        }


                    }
                }

                // New forms of IsWorkBox items fall through to the ContentTypeManager check below.
                if (SPContext.Current.FormContext.FormMode == SPControlMode.Display || SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
                {
                    return;
                }
            }

            string contentTypeID = "";

            if (this.ControlMode == SPControlMode.New)
            {
                contentTypeID = SPBuiltInContentTypeId.Item.ToString();
            }
            else
            {

                if (this.ListItem.ContentType == null)
                    contentTypeID = this.List.ContentTypes[0].Id.ToString();
                else
                    contentTypeID = this.ListItem.ContentType.Id.ToString();
            }

            ContentTypeManager ctManager = new ContentTypeManager(this.Web, this.ListId, contentTypeID);

            // The log lines tell an expired trial apart from missing settings; in either case the
            // selector is left untouched.
            if (!ctManager.Enabled || !ctManager.Exists || !ctManager.ContentTypeAvailable || Trial.Expired())
            {
                if(Trial.Expired())
                    logger.High("SCP 2007 license is expired.");

                if (!ctManager.Enabled || !ctManager.Exists)
                    logger.High("SCP configuration file does not exists for current list.");
 
                return;
            }

            ctManager.LoadConfiguration();

            // Anonymous users never see the selector once the list's settings apply.
            if (!HttpContext.Current.User.Identity.IsAuthenticated)
            {
                this.Visible = false;
                return;
            }


            SPSecurity.RunWithElevatedPrivileges(delegate()
            {

 

                if (spField != null)
                {

                    if (ControlMode == SPControlMode.Display)
                    {
                        if (!ctManager.Display(spField, this.Web.CurrentUser))
                        {
                            this.Visible = false;
                            return;
                        }
                    }
                    else
                    {
                        // Same downgrade as in the IsWorkBox branch: the selector is read-only
                        // without the edit right, and hidden when display is denied as well.
                        if (!ctManager.Edit(spField, this.Web.CurrentUser))
                        {
                            this.ControlMode = SPControlMode.Display;
                            if (!ctManager.Display(spField, this.Web.CurrentUser))
                            {
                                this.Visible = false;
                            }
                        }
                    }



                }


            });

        }

    }


}
