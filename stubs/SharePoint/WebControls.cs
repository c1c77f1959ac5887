// Stand-in for SharePoint's web controls, page bases, alerts, SOAP services and search web parts:
// ASP.NET controls with the members the hosted code uses, doing what a page in a farm of this
// stand-in can do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    public class SPControl : Control
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }

        public static SPSite GetContextSite(HttpContext context)
        {
            return SPContext.Current.Site;
        }
    }

    /// <summary>A literal whose text is HTML-encoded when rendered.</summary>
    public class EncodedLiteral : Literal
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(Text));
        }
    }

    public class CssLink : WebControl
    {
    }

    public class UnsecuredLayoutsPageBase : Microsoft.SharePoint.WebPartPages.WebPartPage
    {
        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        public SPSite Site
        {
            get { return SPContext.Current.Site; }
        }
    }

    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
    }

    /// <summary>Holds one field's template; the iterator sets its mode and field name.</summary>
    public class TemplateContainer : Control, INamingContainer
    {
        public string TemplateName { get; set; }

        internal SPControlMode ControlMode { get; set; }

        internal string FieldName { get; set; }
    }

    /// <summary>A control of a list form: in the mode of the form it is on.</summary>
    public class FormComponent : SPControl
    {
        private SPControlMode mode;

        public virtual SPControlMode ControlMode
        {
            get { return mode == SPControlMode.Invalid && SPContext.Current != null ? SPContext.Current.FormContext.FormMode : mode; }
            set { mode = value; }
        }

        public string TemplateName { get; set; }

        public SPList List
        {
            get { return SPContext.Current.List; }
        }

        public SPListItem ListItem
        {
            get { return SPContext.Current.ListItem; }
        }

        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        public Guid ListId
        {
            get { return List.ID; }
        }

        protected TemplateContainer TemplateContainer { get; set; }
    }

    /// <summary>The fields of a list form, one control a field the form does not exclude.</summary>
    public class ListFieldIterator : FormComponent
    {
        public ITemplate ControlTemplate { get; set; }

        public SPFieldCollection Fields
        {
            get { return List.Fields; }
        }

        protected virtual bool IsFieldExcluded(SPField field)
        {
            return field.Hidden;
        }
    }

    public class InitContentType : FormComponent
    {
    }

    public class FolderFormFields : FormComponent
    {
    }

    public class CreatedModifiedInfo : FormComponent
    {
    }

    public class ChangeContentType : FormComponent
    {
    }

    public class AttachmentButton : FormComponent
    {
    }

    public class ViewSelectorMenu : Control
    {
        public Guid ListId
        {
            get { return SPContext.Current.List.ID; }
        }

        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            SetMenuItemProperties();
        }

        /// <summary>Shows the view's name as the menu's text.</summary>
        protected virtual void SetMenuItemProperties()
        {
            Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(SPContext.Current.List.Title)));
        }
    }

    public enum PermissionContext { CurrentWeb, CurrentList, CurrentItem, CurrentSite, RootSite, CurrentFolder }

    public enum PermissionMode { All, Any }

    /// <summary>A menu item, shown only to users who hold its permissions in its context.</summary>
    public class MenuItemTemplate : WebControl
    {
        public SPBasePermissions Permissions { get; set; }

        public PermissionContext PermissionContext { get; set; }

        public PermissionMode PermissionMode { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            SPWeb web = SPContext.Current.Web;
            bool allowed = Permissions == SPBasePermissions.EmptyMask || (PermissionContext == PermissionContext.CurrentList
                ? SPContext.Current.List.DoesUserHavePermissions(web.CurrentUser, Permissions) : web.DoesUserHavePermissions(Permissions));
            if (Visible && allowed)
            {
                writer.Write("<a class=\"ms-menuitem\" href=\"" + HttpUtility.HtmlAttributeEncode(ClientOnClickNavigateUrl) + "\" title=\""
                    + HttpUtility.HtmlAttributeEncode(Description) + "\">" + HttpUtility.HtmlEncode(Text) + "</a>");
            }
        }

        public string Text { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public string ClientOnClickNavigateUrl { get; set; }
    }

    public class PickerEntity
    {
        public PickerEntity()
        {
            EntityData = new Hashtable();
        }

        public string Key { get; set; }

        public string DisplayText { get; set; }

        public bool IsResolved { get; set; }

        public Hashtable EntityData { get; set; }
    }

    /// <summary>
    /// A people picker: a table holding the accounts box (upLevelDiv) and the check-names button, posted
    /// back as a comma-separated list and resolved against the site's users and the farm's accounts.
    /// </summary>
    public class PeopleEditor : WebControl, IPostBackDataHandler, INamingContainer
    {
        public PeopleEditor()
        {
            ShowButtons = true;
            CommaSeparatedAccounts = string.Empty;
        }

        public string CommaSeparatedAccounts { get; set; }

        public bool ShowButtons { get; set; }

        public Table TableLayout { get; private set; }

        public string ErrorMessage { get; private set; }

        protected override void CreateChildControls()
        {
            TableLayout = new Table();
            var row = new TableRow();
            var box = new TableCell();
            box.Controls.Add(new Panel { ID = "upLevelDiv" });
            var buttons = new TableCell();
            buttons.Controls.Add(new HyperLink { ID = "checkNames", Text = "Check Names", Visible = ShowButtons });
            row.Cells.Add(box);
            row.Cells.Add(buttons);
            TableLayout.Rows.Add(row);
            Controls.Add(TableLayout);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
            Page.RegisterRequiresPostBack(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"text\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(CommaSeparatedAccounts) + "\" />");
            RenderChildren(writer);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            CommaSeparatedAccounts = postCollection[postDataKey] ?? string.Empty;
            Validate();
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        /// <summary>Resolves every account; the resolved keys replace the typed ones.</summary>
        public virtual void Validate()
        {
            var keys = new List<string>();
            foreach (string account in CommaSeparatedAccounts.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PickerEntity entity = ValidateEntity(new PickerEntity { Key = account.Trim(), DisplayText = account.Trim() });
                keys.Add(entity.Key);
                if (!entity.IsResolved)
                {
                    ErrorMessage = "No exact match was found for " + entity.Key;
                }
            }
            CommaSeparatedAccounts = string.Join(",", keys);
        }

        /// <summary>A site user, a site group or a farm account or domain group of that name.</summary>
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            SPWeb web = SPContext.Current.Web;
            string key = needsValidation.Key;
            SPUser user = web.SiteUsers.FirstOrDefault(u => u.LoginName.Equals(key, StringComparison.OrdinalIgnoreCase));
            SPGroup group = web.SiteGroups.FirstOrDefault(g => g.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            XElement account = FarmFile.Root.Elements().FirstOrDefault(a => (a.Name == "Account" || a.Name == "DomainGroup")
                && FarmFile.Attr(a, a.Name == "Account" ? "Login" : "Name").Equals(key, StringComparison.OrdinalIgnoreCase));
            needsValidation.IsResolved = user != null || group != null || account != null;
            needsValidation.Key = user != null ? user.LoginName : group != null ? group.Name : account != null ? FarmFile.Attr(account, account.Name == "Account" ? "Login" : "Name") : key;
            return needsValidation;
        }

        public bool MultiSelect { get; set; }

        public bool AllowEmpty { get; set; }

        public string SelectionSet { get; set; }
    }

    public class SPGridView : GridView
    {
    }

    public static class SPResource
    {
        /// <summary>The stock picker texts the hosted controls ask for.</summary>
        public static string GetString(string name, params object[] values)
        {
            return name == "PickerSpace" ? "&#160;" : name;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public enum ViewType { None, Html, Grid, Calendar, Recurrence, Chart, Gantt }
}
