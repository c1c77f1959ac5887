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

        /// <summary>The attachments rows (TemplateName AttachmentRows): each attachment with its delete link.</summary>
        protected override void CreateChildControls()
        {
            if (TemplateName == "AttachmentRows" && ListItem != null)
            {
                Controls.Add(new LiteralControl("<tr id=\"idAttachmentsRow\"><td class=\"ms-formlabel\">Attachments</td><td class=\"ms-formbody\">"
                    + string.Concat(ListItem.Attachments.Select(a => "<a href=\"" + ListItem.Attachments.UrlPrefix + a + "\">" + HttpUtility.HtmlEncode(a) + "</a>"
                        + (ControlMode == SPControlMode.Display ? string.Empty : " <a href=\"javascript:RemoveAttachmentFromServer('" + a + "')\">Delete</a>") + "<br/>"))
                    + "</td></tr>"));
            }
        }
    }

    /// <summary>The fields of a list form, one control a field the form does not exclude.</summary>
    public class ListFieldIterator : FormComponent
    {
        private ITemplate template = new FieldTemplate();

        /// <summary>The template of one field: by default a row with the field's label and value or input.</summary>
        public ITemplate ControlTemplate
        {
            get { return template; }
            set { template = value; }
        }

        public SPFieldCollection Fields
        {
            get { return List.Fields; }
        }

        /// <summary>Hidden fields, read-only ones outside display forms, and those that have controls of their own.</summary>
        protected virtual bool IsFieldExcluded(SPField field)
        {
            return field.Hidden || (ControlMode != SPControlMode.Display && field.ReadOnlyField) || field.InternalName == "ContentType" || field.InternalName == "Attachments";
        }

        protected override void CreateChildControls()
        {
            foreach (SPField field in Fields)
            {
                if (!IsFieldExcluded(field))
                {
                    var container = new TemplateContainer { FieldName = field.InternalName, ControlMode = ControlMode };
                    Controls.Add(container);
                    ControlTemplate.InstantiateIn(container);
                }
            }
        }

        private class FieldTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new CompositeField());
            }
        }
    }

    /// <summary>One field of a form: its label, and its value, or an input in edit and new forms.</summary>
    public class CompositeField : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            var container = (TemplateContainer)Parent;
            SPField field = SPContext.Current.List.Fields.GetFieldByInternalName(container.FieldName);
            SPListItem item = SPContext.Current.ListItem;
            string value = item == null ? string.Empty : HttpUtility.HtmlEncode(FarmFile.Text(item[field.InternalName]));
            writer.Write("<tr><td class=\"ms-formlabel\">" + HttpUtility.HtmlEncode(field.Title) + "</td><td class=\"ms-formbody\">"
                + (container.ControlMode == SPControlMode.Display ? value : "<input name=\"" + field.InternalName + "\" value=\"" + value + "\" />") + "</td></tr>");
        }
    }

    /// <summary>A control template of the setup folder's CONTROLTEMPLATES, known by its ID.</summary>
    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }
    }

    /// <summary>
    /// Shows the rendering template of its name (by default the list's form), taken from the control
    /// templates as SharePoint takes them: each file of CONTROLTEMPLATES in name order, a later
    /// template of the same ID replacing an earlier one.
    /// </summary>
    public class TemplateBasedControl : Control
    {
        public string TemplateName { get; set; }

        protected override void CreateChildControls()
        {
            string folder = System.IO.Path.Combine(Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath("Template"), "CONTROLTEMPLATES");
            RenderingTemplate found = null;
            foreach (string file in System.IO.Directory.GetFiles(folder, "*.ascx").OrderBy(f => f, StringComparer.Ordinal))
            {
                Control templates = Page.LoadControl("~/_controltemplates/" + System.IO.Path.GetFileName(file));
                found = templates.Controls.OfType<RenderingTemplate>().LastOrDefault(t => t.ID == TemplateName) ?? found;
            }
            var container = new TemplateContainer { TemplateName = TemplateName };
            Controls.Add(container);
            if (found != null)
            {
                found.Template.InstantiateIn(container);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<table class=\"ms-formtable\">");
            RenderChildren(writer);
            writer.Write("</table>");
        }
    }

    /// <summary>The form of a list item page: the list's form template.</summary>
    public class ListFormWebPart : TemplateBasedControl
    {
        public ListFormWebPart()
        {
            TemplateName = "ListForm";
        }
    }

    public class InitContentType : FormComponent
    {
    }

    /// <summary>The name of a library item's file.</summary>
    public class FolderFormFields : FormComponent
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (ListItem != null && ListItem.ParentList.BaseType == SPBaseType.DocumentLibrary)
            {
                writer.Write("<tr><td class=\"ms-formlabel\">Name</td><td class=\"ms-formbody\">" + HttpUtility.HtmlEncode(ListItem.Name) + "</td></tr>");
            }
        }
    }

    /// <summary>When the item was created and last modified.</summary>
    public class CreatedModifiedInfo : FormComponent
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (ListItem != null)
            {
                writer.Write("<tr><td class=\"ms-descriptiontext\">Created at " + FarmFile.Text(ListItem["Created"]) + ", last modified at " + FarmFile.Text(ListItem["Modified"]) + "</td></tr>");
            }
        }
    }

    /// <summary>The item's content type, a choice of the list's content types in edit and new forms.</summary>
    public class ChangeContentType : FormComponent
    {
        protected override void Render(HtmlTextWriter writer)
        {
            string current = ListItem == null || ListItem.ContentType == null ? string.Empty : ListItem.ContentType.Name;
            writer.Write("<tr><td class=\"ms-formlabel\">Content Type</td><td class=\"ms-formbody\">" + (ControlMode == SPControlMode.Display ? HttpUtility.HtmlEncode(current)
                : "<select name=\"ContentType\">" + string.Concat(List.ContentTypes.Select(c => "<option" + (c.Name == current ? " selected=\"selected\"" : "") + ">" + HttpUtility.HtmlEncode(c.Name) + "</option>")) + "</select>") + "</td></tr>");
        }
    }

    /// <summary>The link that attaches a file, in edit and new forms.</summary>
    public class AttachmentButton : FormComponent
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (ControlMode != SPControlMode.Display)
            {
                writer.Write("<tr><td><a class=\"ms-toolbar\" href=\"javascript:UploadAttachment()\">Attach File</a></td></tr>");
            }
        }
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
            SPUser user = web.SiteUsers.Find(key);
            SPGroup group = web.SiteGroups.Find(key);
            Func<XElement, string> accountName = a => FarmFile.Attr(a, a.Name == "Account" ? "Login" : "Name");
            XElement account = FarmFile.Root.Elements().FirstOrDefault(a => (a.Name == "Account" || a.Name == "DomainGroup") && accountName(a).Equals(key, StringComparison.OrdinalIgnoreCase));
            needsValidation.IsResolved = user != null || group != null || account != null;
            needsValidation.Key = user != null ? user.LoginName : group != null ? group.Name : account != null ? accountName(account) : key;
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
