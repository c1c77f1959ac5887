/*
 * Replaces the standard field iteration of a list form so that each field is created, hidden or
 * rendered read-only according to the current user's column rights. CreateChildControls builds the
 * workbox permissions and decides whether protection applies. Under elevated privileges it then
 * adds one template container for each field that IsFieldExcluded lets through, setting the
 * container's field name and control mode by reflection. IsFieldExcluded combines SharePoint's own
 * exclusion, workbox permissions (which take precedence) and the ContentTypeManager rules for
 * display, edit and new forms.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Sysabex.SharePointColumnProtectorPro.Common;
using System.Web;
using System.Web.UI;
using Sysabex.SharePointColumnProtectorPro.Business;
using System.Reflection;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    public class ListFormIterator : ListFieldIterator
    {
        private static SCPLogger logger = new SCPLogger("ListFormIterator");
        /// <summary>
        /// Backing field for CTManager; the manager is built from ContentTypeId, which reads the
        /// page request.
        /// </summary>
        private ContentTypeManager ctManager;
        private SPUser user;
        private string contentTypeId;
        /// <summary>
        /// Nullable so that "not yet computed" is distinct from false; Expired and FeatureActivated
        /// compute their values once per instance.
        /// </summary>
        private bool? expired;
        private bool? featureActivated;
        /// <summary>
        /// Assigned only in CreateChildControls while the feature is active, so IsFieldExcluded
        /// checks it for null before use.
        /// </summary>
        private WBFieldPermissions WBPermissions;

        private ContentTypeManager CTManager
        {
            get
            {
                if (this.ctManager == null)
                {
                    this.ctManager = new ContentTypeManager(this.Web, this.ListId, this.ContentTypeId);
                }
                return this.ctManager;
            }
        }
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
        private string ContentTypeId
        {
            get
            {
                if (this.contentTypeId == null)
                { 
                    // A display form follows the item's own content type; the query's
                    // ContentTypeID serves new and edit forms, where the type may be switched.
                    if (this.Page.Request.QueryString["ContentTypeID"] == null || (this.ControlMode == SPControlMode.Display && this.ListItem != null && this.ListItem.ContentType != null))
                    {
                        // On display forms, or when no query value is given, the item's content
                        // type is used, or the list's first content type if the item has none.
                        if (this.ListItem.ContentType == null)
                        {
                            this.contentTypeId = this.List.ContentTypes[0].Id.ToString();
                        }
                        else
                        {
                            this.contentTypeId = this.ListItem.ContentType.Id.ToString();
                        }
                    }
                    else
                    {
                        this.contentTypeId = this.Page.Request.QueryString["ContentTypeID"].ToString();
                    }
                }
                return this.contentTypeId;
            }
        }
        private bool Expired
        {
            get
            {
                if (this.expired == null)
                {
                    this.expired = Trial.Expired();
                }
                return this.expired.Value;
            }
        }
        private bool FeatureActivated
        {
            get
            {
                if (this.featureActivated == null)
                {
                    this.featureActivated = FeatureHelper.ScpFeatureActivated(SPContext.Current);
                }
                return this.featureActivated.Value;
            }
        }

        

        protected override bool IsFieldExcluded(SPField field)
        {
            // Fields that SharePoint already excludes stay excluded; standard system fields are
            // left out of the log so that only other fields are reported.
            if (base.IsFieldExcluded(field))
            {
                if (field.InternalName != "ContentType" && field.InternalName != "Attachments" &&
                    field.InternalName != "Modified_x0020_By" && field.InternalName != "Modified" &&
                    field.InternalName != "Created_x0020_By" && field.InternalName != "Created" &&
                    field.InternalName != "Created_x0020_Date" && field.InternalName != "Author" &&
                    field.InternalName != "Editor")
                {
                    logger.Verbose("Field {0} is hidden by SharePoint permission settings", field.InternalName);
                }
                return true;
            }
            if (this.FeatureActivated == false)
            {
                logger.High("SCP feature is not activated (field {0} will be displayed under SharePoint  permission settings)", field.InternalName); 
                // The base check has already returned false by this point, so the field is shown
                // under SharePoint's rules.
                return base.IsFieldExcluded(field);
            }

            //##################################################################################################################
            //    WORK BOX Permission Settings take presscedence!!
            //##################################################################################################################

            if (this.WBPermissions != null && this.WBPermissions.IsWorkBox == true)//Check if Workbox are done with WorkBox Permissions
            {
                logger.Verbose("Field {0} will be displayed under Workbox settings", field.InternalName);

                // On display forms the field stays visible if the workbox allows either display or
                // edit.
                if (SPContext.Current.FormContext.FormMode == SPControlMode.Display)
                { 
                    if (this.WBPermissions.IsListFieldDisplayAllowed(field.InternalName) == false && this.WBPermissions.IsListFieldEditAllowed(field.InternalName) == false)
                    {
                        this.HideFieldBecauseOfPermissions(field);
                        return true;
                    }
                    return false;
                }

                // On edit forms an edit right keeps the field editable, and a display right alone
                // keeps it visible, where CreateChildControls makes it read-only. Other modes,
                // such as New, fall through from this branch to the SCP checks below.
                if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
                {
                    if (this.WBPermissions.IsListFieldEditAllowed(field.InternalName) == true)
                    {
                        return false;
                    }
                    if (this.WBPermissions.IsListFieldDisplayAllowed(field.InternalName) == false)
                    {
                        this.HideFieldBecauseOfPermissions(field);
                        return true;
                    }
                    return false;
                }
            }
            
            //##################################################################################################################
            //    SCP Permissions
            //##################################################################################################################
            if (this.CTManager.Enabled == false || this.CTManager.Exists == false || this.CTManager.ContentTypeAvailable == false || this.Expired)
            {
                logger.High("SCP is off or expired(field {0} will be displayed under SharePoint permission settings)", field.InternalName);
                return false;
            }

            if (!HttpContext.Current.User.Identity.IsAuthenticated)
            {
                //Anonymous users should not see any content
                return true;
            }

            // Hidden only when the user has neither a display nor an edit right, so a user with
            // only an edit right still sees the field on a display form.
            if (SPContext.Current.FormContext.FormMode == SPControlMode.Display)
            {
                bool rtn = (this.CTManager.Display(field, this.User) == false && this.CTManager.Edit(field, this.User) == false);
                if (rtn == true)
                {
                    logger.Verbose("Display Form: User {0} cannot see field {1} (field will be hidden)", this.User.LoginName, field.InternalName);
                }
                return rtn;
            }
            else if (SPContext.Current.FormContext.FormMode == SPControlMode.Edit)
            {
                // An edit right keeps the field editable; otherwise a display right keeps it
                // visible, and CreateChildControls switches it to display mode.
                if (this.CTManager.Edit(field, this.User) == true)
                {
                    return false;
                }
                bool rtn = (this.CTManager.Display(field, this.User) == false);
                if (rtn == true)
                {
                    logger.Verbose("Edit Form: User {0} cannot see field {1} (field will be hidden)", this.User.LoginName, field.InternalName);
                }
                return rtn;
            }
            else if (SPContext.Current.FormContext.FormMode == SPControlMode.New)
            {
                // New forms offer only fields the user can edit; a display right alone is not
                // enough.
                bool rtn = (this.CTManager.Edit(field, this.User) == false);
                if (rtn == true)
                {
                    logger.Verbose("New Form: User {0} cannot edit field {1} (field will be hidden)", this.User.LoginName, field.InternalName);
                }
                return rtn;
            }
            // Any other form mode leaves the field visible.
            return false;
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        protected override void Render(HtmlTextWriter output)
        {
            base.Render(output);            
        }
        protected override void CreateChildControls()
        {
            bool configureControls;
            SPSecurity.CodeToRunElevated config = null;
            if (this.FeatureActivated == true)
            {
                this.WBPermissions = new WBFieldPermissions(this.ListItem);

                // Existing children are cleared so that only the containers built below, or those
                // from the base call, exist.
                this.Controls.Clear();
                if (this.ControlTemplate == null)
                {
                    throw new ArgumentException("Could not find ListFieldIterator control template.");
                }
                configureControls = true;
                // When SCP protection is not in force, a workbox item can still drive the form;
                // otherwise the reason is logged, the base class builds its standard controls and
                // the elevated loop does not run.
                if (this.CTManager.Enabled == false || this.CTManager.Exists == false || this.CTManager.ContentTypeAvailable == false || this.Expired)
                {
                    if (this.WBPermissions != null && this.WBPermissions.IsWorkBox == true)
                    {
                        configureControls = true;
                        logger.Verbose("Workbox is running on current item.");
                    }
                    else
                    {
                        configureControls = false;
                        if (this.Expired)
                        {
                            logger.High("SCP 2007 license is expired.");
                        }
                        if (this.CTManager.Enabled == false || this.CTManager.Exists == false)
                        {
                            logger.High("SCP configuration file does not exists for current list.");
                        }
                        base.CreateChildControls();
                    }
                }
                if (configureControls)
                {
                    if (config == null)
                    {
                        config = delegate()
                        {
                            //Elevate Access to verify Permissions
                            for (int i = 0; i < this.Fields.Count; i++)
                            {
                                SPField field = this.Fields[i];

                                if (!this.IsFieldExcluded(field))
                                {
                                    TemplateContainer container = new TemplateContainer();
                                    this.Controls.Add(container);
                                    // The field name is set by reflection before the template is
                                    // instantiated in the container.
                                    SetTemplateContainerFieldName(container, field.InternalName);
                                    SPControlMode ctrlMode = this.ControlMode;

                                    //Workbox Permissions can overrule SCP Permissions.
                                    if (this.WBPermissions.IsWorkBox == true)
                                    {
                                        if (ctrlMode == SPControlMode.Edit)
                                        {
                                            if (this.WBPermissions.IsListFieldEditAllowed(field.InternalName) == false && this.WBPermissions.IsListFieldDisplayAllowed(field.InternalName) == true)
                                            {
                                                ctrlMode = SPControlMode.Display;
                                            }
                                        }
                                    }
                                        //SCP Permissions
                                    else
                                    {
                                        if (ctrlMode == SPControlMode.Edit)//Means you are trying to edit an item...
                                        {
                                            // On an edit form, a field the user may see but not
                                            // edit is switched to display mode, so its value shows
                                            // without an input.
                                            if (this.CTManager.Enabled == true && this.CTManager.Exists == true && this.CTManager.ContentTypeAvailable == true && this.Expired == false &&
                                                this.CTManager.Edit(field, this.User) == false && this.CTManager.Display(field, this.User) == true)
                                            {
                                                 ctrlMode = SPControlMode.Display;
                                            }
                                        }
                                    }

                                    SetControlMode(container, ctrlMode);
                                    this.ControlTemplate.InstantiateIn(container);
                                }
                            }
                        };
                    }  
                    // The whole loop, including the IsFieldExcluded calls, runs elevated; the
                    // return skips the base class so that only these containers exist.
                    SPSecurity.RunWithElevatedPrivileges(config);
                    return;
                }
            }
            else
            {
                // With the feature inactive, the site URL is logged and the standard controls are
                // built.
                logger.High("SCP is not activated on {0} -> To enable SCP permissions go to site collection features page and activate it. ", this.List.ParentWeb.Site.Url);
                base.CreateChildControls();
            }
        }
        /// <summary>
        /// Only logs the event; the caller returns true to hide the field. The message names the
        /// SharePoint user, or else the authenticated identity name, or else reports an anonymous
        /// user.
        /// </summary>
        private void HideFieldBecauseOfPermissions(SPField field)
        {
            if (this.User != null)
            {
                logger.High("User {0} has no rights to see field {1}", this.User.LoginName, field.InternalName);
            }
            else
            {
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    logger.High("User {0} has no rights to see field {1}", HttpContext.Current.User.Identity.Name, field.InternalName);
                }
                else
                {
                    logger.High("Anonymous user has no rights to see field {0}", field.InternalName);
                }
            }
         }
        /// <summary>
        /// Sets the container's non-public ControlMode property by reflection; on failure the error
        /// is logged and the container keeps its own mode.
        /// </summary>
        private static void SetControlMode(TemplateContainer container, SPControlMode mode)
        {
            try
            {
                PropertyInfo controlModeProperty = container.GetType().GetProperty("ControlMode", BindingFlags.NonPublic | BindingFlags.Instance);
                controlModeProperty.SetValue(container, mode, null);
            }
            catch (Exception exp)
            {
                logger.Unexpected("SetControlMode method -> field {0} ", exp,container.TemplateName);
            }
        }
        /// <summary>
        /// Sets the non-public FieldName property the same way; a failure is logged and the
        /// template is still instantiated afterwards.
        /// </summary>
        private static void SetTemplateContainerFieldName(TemplateContainer container, string fieldName)
        {
            try
            {
                PropertyInfo fieldNameSetter = container.GetType().GetProperty("FieldName", BindingFlags.NonPublic | BindingFlags.Instance);
                fieldNameSetter.SetValue(container, fieldName, null);
            }
            catch (Exception exp)
            {
                logger.Unexpected("SetControlMode method -> field {0} ", exp, container.TemplateName);
            }
        }
    }
}
