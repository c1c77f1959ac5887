/*
 * Extends the SharePoint people picker with extra controls placed before the check-names button.
 * These are an optional "set all" link, an image button that copies the current list's
 * role-assignment logins into the picker, and a link that adds the authenticated-users account.
 * OnPreRender emits the client functions those links call. SetAll_{ID} copies the picker's text
 * into every element whose ID appears, ";#"-separated, in the field named by ClientIDItems; that
 * field comes from the parent ColumnPermissionItem according to Mode. Render binds the
 * authenticated-users link to the account name resolved at that moment. Errors in validation,
 * creation and rendering are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Principal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

using System.Text;
using Sysabex.SharePointColumnProtectorPro.Business;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    public class FMPeopleEditor : PeopleEditor
    {
        #region Fields

        private bool _showHeader;
        private string _textBoxClientId;
        private HyperLink linkAdd;
        private string _clientIdItems;
        private HyperLink linkAddAuthUsers;
        private ImageButton linkCopyPermissions;

        //Parent Control
        private UserControls.ColumnPermissionItem columnPermissionItem;
        /// <summary>
        /// Parent item that supplies the client IDs of its editor and display item lists.
        /// </summary>
        public UserControls.ColumnPermissionItem ColumnPermissionItem
        {
            get { return columnPermissionItem; }
            set { columnPermissionItem = value; }
        }

        //Mode
        private FMPeopleEditorMode mode;
        /// <summary>
        /// Selects which of the parent's ID lists ClientIDItems reads.
        /// </summary>
        public FMPeopleEditorMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        Common.SCPLogger log = new Common.SCPLogger("FMPeopleEditor");


        #endregion

        #region Properties

        public string ClientIDItems
        {
            get
            {
                // Once a value is stored it is kept. Without a parent, or with a Mode other than
                // Edit or Display, the getter returns what is stored (initially null) and retries
                // on the next read.
                if (string.IsNullOrEmpty(_clientIdItems) && ColumnPermissionItem != null)
                {
                    switch (Mode)
                    {
                        case FMPeopleEditorMode.Edit:
                            _clientIdItems = ColumnPermissionItem.EditorClientIDItems;
                            break;

                        case FMPeopleEditorMode.Display:
                            _clientIdItems = ColumnPermissionItem.DisplayClientIDItems;
                            break;
                    }
                }

                return _clientIdItems;
            }

            set
            {
                _clientIdItems = value;
            }
        }

        public bool ShowHeader
        {
            get
            {
                return _showHeader;
            }

            set
            {
                _showHeader = value;
            }
        }

        /// <summary>
        /// Hides the base property and returns the client ID of the "upLevelDiv" element, which
        /// both client scripts read from or write to. The first result is cached, including an
        /// empty string when TableLayout was still null at that point.
        /// </summary>
        public new string TextBoxClientID
        {
            get
            {
                if (_textBoxClientId == null)
                {
                    if (TableLayout == null)
                        _textBoxClientId = string.Empty;
                    else
                        _textBoxClientId = TableLayout.FindControl("upLevelDiv").ClientID;
                }

                return _textBoxClientId;
            }
        }

        #endregion

        #region Events
        
        public override void Validate()
        {
            try
            {
                // Validation exceptions are logged and swallowed, so the page does not fail on
                // them.
                base.Validate();
            }
            catch (Exception exc)
            {
                log.Unexpected("Validate error:", exc);
            }
        }

        /// <summary>
        /// Every catch ends the same way: the entity is returned as given, unresolved, and logged
        /// with its key. The catches differ only in the message. The two HttpException subclasses
        /// are caught before HttpException itself, because otherwise their handlers could never
        /// run.
        /// </summary>
        public override PickerEntity ValidateEntity(PickerEntity entity)
        {
            PickerEntity result = null;

            try
            {
                result = base.ValidateEntity(entity);
            }
            catch (System.Web.HttpRequestValidationException http)
            {
                result = entity;
                log.Unexpected("ValidatEntity - HttpRequestValidationException for '{0}'. ", http, entity.Key);
            }
            catch (System.Web.HttpCompileException compie)
            {
                result = entity;
                log.Unexpected("ValidatEntity - HttpCompileException for '{0}'. ", compie, entity.Key);
            }
            catch (System.Web.HttpException xcp)
            {
                result = entity;
                log.Unexpected("ValidatEntity - HttpException for '{0}'. ", xcp, entity.Key);
            }
            catch (System.Security.Principal.IdentityNotMappedException inmp)
            {
                result = entity;
                log.Unexpected("ValidatEntity - IdentityNotMappedException for '{0}'. ", inmp, entity.Key);
            }
            catch (System.TimeoutException timeOut)
            {
                result = entity;
                log.Unexpected("ValidatEntity - TimeoutException for '{0}'. ", timeOut, entity.Key);
            }
            catch (Exception exc)
            {
                result = entity;
                log.Unexpected("ValidateEntity - General exception for '{0}'.", exc, entity.Key);
            }

            return result;
        }

        #endregion

        #region Creation control and postback

        protected override void CreateChildControls()
        {
            try
            {
                // Must run first, because TableLayout and the checkNames control exist only after
                // the base has built its children.
                base.CreateChildControls();

                TableCell tableCell = (TableCell)TableLayout.FindControl("checkNames").Parent;

                HtmlGenericControl div = new HtmlGenericControl("div");
                div.Attributes.Add("class", "div_icon");               

                PlaceHolder divPanel = new PlaceHolder();
                CreateTopPanel(divPanel);
                CreateLinkCopyPromissions(divPanel);
                CreateAuthenticatedLinkElement(divPanel);

                div.Controls.Add(divPanel);
                // Inserting at index 0 of the checkNames cell makes the panel render before the
                // picker's own buttons, in the order header, copy button, then authenticated link.
                tableCell.Controls.AddAt(0, div);
            }
            catch (Exception exc)
            {
                log.Unexpected("CreateChildControls error:", exc);
            }
        }

        private void CreateLinkCopyPromissions(Control oParent)
        {
            PlaceHolder divCopyPanel = new PlaceHolder();

            //link copy permissions for inherited
            linkCopyPermissions = new ImageButton();
            // An ImageButton posts back, so linkCopyPermissions_Click runs during the postback
            // event phase. That only works if this ID is recreated identically on every request.
            linkCopyPermissions.ID = "linkCopyPermissions";
            linkCopyPermissions.ImageUrl = "~/_layouts/Sysabex.SharePointColumnProtectorPro/img/scpCopyPermissions.gif";
            linkCopyPermissions.Attributes.Add("onmouseover", "self.status='javascript:'; this.style.cursor='pointer'; return true;");
            linkCopyPermissions.Attributes.Add("onmouseout", "self.status=''; this.style.cursor='default'; return true;");
            linkCopyPermissions.ToolTip = Resources.Sysabex_SharepointColumnProtectorPro.FMPeopleEditor_LinkCopyPermissionsToolTip;
            linkCopyPermissions.Click += new ImageClickEventHandler(linkCopyPermissions_Click);
            divCopyPanel.Controls.Add(linkCopyPermissions);            

            LiteralControl ltlLeft = new LiteralControl(SPHttpUtility.NoEncode(SPResource.GetString("PickerSpace")));
            ltlLeft.ID = "psLinkCopyPermissions";
            divCopyPanel.Controls.Add(ltlLeft);

            oParent.Controls.Add(divCopyPanel);
        }

        private void CreateTopPanel(Control oParent)
        {
            PlaceHolder divTopPanel = new PlaceHolder();
            // Nothing is added when ShowHeader is false; OnPreRender also skips the matching
            // SetAll script then.
            if (ShowHeader)
            {
                //link SetAll
                divTopPanel.Controls.Add(new LiteralControl("<a id=\"" + ClientID + "_linkSetAll\" class=\"ms-vb2 linkSetAllcss\" \r\n                        onmouseover=\"self.status='javascript:'; this.style.cursor='pointer';this.style.textDecoration='underline'; return true;\"\r\n                        onmouseout=\"self.status=''; this.style.cursor='default';this.style.textDecoration='none'; return true;\"\r\n                        onclick=\"javascipt:SetAll_" + this.ID + "()\"\r\n                        style=\"display:inline\" title=\"" + Resources.Sysabex_SharepointColumnProtectorPro.FMPeopleEditor_LinkSetAllToolTip + "\">\r\n                           <div id=\"divCopy\" style=\"display:inline;color:blue\"><img  src=\"/_layouts/Sysabex.SharePointColumnProtectorPro/img/scpCHECKALL.GIF\" complete=\"complete\" style=\"display:inline\" />\r\n                                " + Resources.Sysabex_SharepointColumnProtectorPro.FMPeopleEditor_LinkSetAllText + "</div>\r\n                        </a>"));

                LiteralControl ltlMid = new LiteralControl(SPHttpUtility.NoEncode(Resources.Sysabex_SharepointColumnProtectorPro.FMPeopleEditor_LinkAllShift));
                ltlMid.ID = "psLinkAllShift";
                divTopPanel.Controls.Add(ltlMid);

                LiteralControl ltlRight = new LiteralControl(SPHttpUtility.NoEncode(SPResource.GetString("PickerSpace")));
                ltlRight.ID = "psLinkSetAll";
                divTopPanel.Controls.Add(ltlRight);

                oParent.Controls.Add(divTopPanel);
            }
        }

        private void CreateAuthenticatedLinkElement(Control oParent)
        {
            //link Add
            linkAdd = new HyperLink();
            linkAdd.ID = "linkAddAuthUsers";
            linkAdd.ImageUrl = "~/_layouts/Sysabex.SharePointColumnProtectorPro/img/scpmemberdl.gif";
            linkAdd.Attributes.Add("onmouseover", "self.status='javascript:'; this.style.cursor='pointer'; return true;");
            linkAdd.Attributes.Add("onmouseout", "self.status=''; this.style.cursor='default'; return true ;");
            linkAdd.ToolTip = HttpContext.GetGlobalResourceObject("wss", "permsetup_addauthtitle").ToString();
            // ShowButtons only controls visibility; Render still assigns the onclick regardless.
            linkAdd.Visible = ShowButtons;
            oParent.Controls.Add(linkAdd);

            LiteralControl ltlSpace = new LiteralControl(SPHttpUtility.NoEncode(SPResource.GetString("PickerSpace")));
            ltlSpace.ID = "psLinkAddAuthUsers";
            oParent.Controls.Add(ltlSpace);
        }

        /// <summary>
        /// Appends each role-assignment login on the current list, comma-prefixed, unless its text
        /// already occurs in CommaSeparatedAccounts. For example, "a\x" plus the logins "a\x" and
        /// "b\y" gives "a\x,b\y"; starting from an empty string, "b\y" gives ",b\y".
        /// </summary>
        void linkCopyPermissions_Click(object sender, ImageClickEventArgs e)
        {
            SPList list = SPContext.Current.List;

            foreach (SPRoleAssignment roleAssignement in list.RoleAssignments)
            {
                RoleAssignment item = new RoleAssignment(roleAssignement);
                if (!this.CommaSeparatedAccounts.Contains(item.LoginName))
                {
                    this.CommaSeparatedAccounts += "," + item.LoginName;
                }
            }
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Keying by ID gives each editor instance its own SetAll function, registered once per
            // page.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(this.ID + "FMPeopleEditorScript") && ShowHeader)
            {
                StringBuilder strScript = new StringBuilder("function SetAll_" + this.ID + "(){");
                strScript.AppendLine();
                strScript.AppendLine(@"var source = document.getElementById('" + TextBoxClientID + "');");
                strScript.AppendLine("if(source == null)");
                strScript.AppendLine("     return;");

                strScript.AppendLine(@"var destination = document.getElementById('" + ClientIDItems + "');");
                strScript.AppendLine("if(destination == null)");
                strScript.AppendLine("     return;");

                // After the user confirms, the script splits the ID list on ";#" and copies the
                // source text into each element found, skipping unknown IDs. It then clears the
                // source. For example, "id1;#id2" fills two elements.
                strScript.AppendLine("if(confirm('" + Resources.Sysabex_SharepointColumnProtectorPro.ContentTypeAspx_SetAllConfirm + "')){var crtIdDelmiter = \";#\";");
                strScript.AppendLine("var controls = destination.value.split(crtIdDelmiter);");
                strScript.AppendLine("var controlsCount = controls.length;");
                strScript.AppendLine("for(var i=0; i<controlsCount; i++)");
                strScript.AppendLine("{");
                strScript.AppendLine("     var controlID = controls[i];");
                strScript.AppendLine("     var control = document.getElementById(controlID);");
                strScript.AppendLine("     if(control == null)");
                strScript.AppendLine("         continue;");
                strScript.AppendLine("     control.innerText=source.innerText;");
                strScript.AppendLine("}source.innerText = '';}}");




                strScript.AppendLine();
                Page.ClientScript.RegisterClientScriptBlock(GetType(), this.ID + "FMPeopleEditorScript", strScript.ToString(), true);
            }

            // This function takes its target as a parameter, so one copy serves every instance on
            // the page.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("FMPeopleEditorScript2"))
            {
                StringBuilder strScriptAuth = new StringBuilder("");
                strScriptAuth.AppendLine();
                //add authenticated users
                strScriptAuth.AppendLine("function AddAuthenticatedUsers(controlId, value){");
                strScriptAuth.AppendLine(" var control = document.getElementById(controlId);");
                strScriptAuth.AppendLine(" if(control == null)");
                strScriptAuth.AppendLine("     return;");

                // The check is a case-insensitive containment test, so a value already present is
                // not added twice. Existing text gets a "; " separator, so "x" plus "y" becomes
                // "x; y".
                strScriptAuth.AppendLine(" var oldValue = control.innerText.toLowerCase();");
                strScriptAuth.AppendLine(" var newValue = value.toLowerCase();");
                strScriptAuth.AppendLine(" if(oldValue.indexOf(newValue) == -1){");
                strScriptAuth.AppendLine("     if(oldValue.length > 0)");
                strScriptAuth.AppendLine("         value = '; ' + value;");
                strScriptAuth.AppendLine("     control.innerText += value;");
                strScriptAuth.AppendLine("}}");

                Page.ClientScript.RegisterClientScriptBlock(GetType(), "FMPeopleEditorScript2", strScriptAuth.ToString(), true);
            }
        }

        #region SaveSettings

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                // Resolves the well-known authenticated-users SID to an account name at each
                // render.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                String userName = sid.Translate(typeof(NTAccount)).Value;
                // Doubling the backslashes keeps the account name intact inside the single-quoted
                // JavaScript literal: DOMAIN\Name is written as DOMAIN\\Name, which the script
                // reads back as one backslash.
                userName = userName.Replace("\\", "\\\\");
                linkAdd.Attributes.Add("onclick", "AddAuthenticatedUsers('" + TextBoxClientID + "', '" + userName + "');");

                // Sits inside the try, so any earlier failure, including SID translation, is
                // logged and leaves the control unrendered.
                base.Render(writer);
            }
            catch (Exception exc)
            {
                log.Unexpected("Render error:", exc);
            }
        }
        #endregion
    }
}
