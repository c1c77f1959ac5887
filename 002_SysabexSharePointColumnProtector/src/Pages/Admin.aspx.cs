/*
 * Serves a list-level settings page for the column protector. OnInit resolves the list from the
 * request, users without ManagePermissions on that list are redirected, and on first load a
 * ContentTypeManager is synchronized and its content types and ignore level are bound to the grid
 * and radio list. Each postback handler builds its own ContentTypeManager for the same web and
 * list ID, changes the stored configuration, rebinds through LoadManager and registers a
 * window.onload script that hides the wait panel and reports success or failure. OnPreRender runs
 * on every request and rebuilds the localized texts, the user guide link and one shared block of
 * client functions that the buttons and those onload scripts call. License state is computed on
 * first load, and a cached Valid flag disables four bulk buttons when the trial check reports
 * expiry.
 */
namespace Sysabex.SharePointColumnProtectorPro.Pages
{
    using System;
    using System.Net;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Collections.Generic;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;

    using Sysabex.SharePointColumnProtectorPro.Business;
    using Sysabex.SharePointColumnProtectorPro.Common;
    using Sysabex.SharePointColumnProtectorPro.Resources;

    /// <summary>
    /// Protected control fields are assigned by ASP.NET from the controls whose IDs match their
    /// names, and the event handlers below are reached by name from those controls.
    /// </summary>
    public class Admin : LayoutsPageBase
    {
        /// <summary>
        /// Resolved in OnInit, before Page_Load and any click handler, so the permission check and
        /// the fallback redirect in BtnOk_Click can rely on it.
        /// </summary>
        protected SPList list;
        public string listUrl;
        protected EncodedLiteral litPageTopTitle;
        protected EncodedLiteral litPageTitle;
        protected Label litPageShortDesc;
        protected EncodedLiteral litPageSectionTitle;
        protected EncodedLiteral litPageDesc;
        protected SPGridView sgvContentTypeList;
        protected LinkButton lbnTurnOnAll;
        protected LinkButton lbnTurnOffAll;
        protected LinkButton BtnClearSettings;
        protected LinkButton BtnResetSettings;
        protected Button BtnIgnoreSCPLevel;
        protected Button BtnLoadSettings;

        protected HtmlInputFile btnFileUpload;

        /// <summary>
        /// Item values must be names of IgnoreSCPLevel members, because LoadManager selects by
        /// ToString and BtnIgnoreSCPLevel_Click parses the selected value back with Enum.Parse.
        /// </summary>
        protected RadioButtonList rblIgnoreSCPSettings;
        protected EncodedLiteral litIgnoreSCPSectionTitle;
        protected EncodedLiteral litIgnoreSCPSectionDesc;

        /// <summary>
        /// Rows of the license table are only ever made visible by CheckSCPLicense and its helpers;
        /// nothing in this class hides them again.
        /// </summary>
        protected Table tblSCPLicense;
        protected TableRow tblRowLicenseInfo;
        protected TableRow tblRowDeveloperVersion;
        protected TableRow tblRowLicenseExpire;
        protected TableRow tblSolveProblem;

        protected Label lblLicenseWillExpire;
        protected Label lblSolveProblem;

        protected HyperLink lnkLicenseBuy;
        protected Label lblDeveloperVersion;
        /// <summary>
        /// Hidden on first load and made visible when alerts could not be attached after a change;
        /// its text is set once in Page_Load.
        /// </summary>
        protected Label errorMsg;

        /// <summary>
        /// Read from the request once in OnInit; every handler passes it with Web to a new
        /// ContentTypeManager instead of keeping one manager between requests.
        /// </summary>
        private Guid _listId;
        /// <summary>
        /// Null until Valid is first read; it then caches the result so the trial check runs at
        /// most once per page instance, that is once per request.
        /// </summary>
        private bool? _isValid = null;

        /// <summary>
        /// Shared by all handlers; failures in synchronization, data binding and each button action
        /// are logged here and then swallowed so the page still renders.
        /// </summary>
        private SCPLogger _logger = new SCPLogger("SCP - Settings");

        /// <summary>
        /// True unless the trial check reports expiry; when false, OnPreRender disables the turn
        /// on, turn off, clear and reset buttons.
        /// </summary>
        protected bool Valid
        {
            get
            {
                if (!_isValid.HasValue)
                {
                    _isValid = !Trial.Expired(this.Page);
                }

                return (bool)_isValid;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _listId = UrlHelper.GetListID(Request);
            list = Web.Lists[_listId];
        }

        /// <summary>
        /// Checks permission on every request, then does the first-load work; on postbacks the grid
        /// and radio list are left to view state, and the handler that fired does its own
        /// rebinding.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The check comes before the IsPostBack return, so postbacks from users lacking
            // ManagePermissions on the list are redirected as well.
            if (!list.DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
                SPUtility.Redirect("AccessDenied.aspx", SPRedirectFlags.UseSource, this.Context);

            if (IsPostBack)
                return;

            // License rows and labels are set only on first load; their Visible and Text values
            // then persist across postbacks through view state.
            CheckSCPLicense();

            ContentTypeManager manager = new ContentTypeManager(Web, _listId);
            // Turned off in every manager this page creates; access is gated instead by the
            // ManagePermissions check above.
            manager.CheckUserPermissions = false;

            // A failed load or synchronization is logged and the page still binds whatever the
            // manager holds, so the grid may show stale or empty data instead of an error.
            try
            {
                manager.LoadConfiguration();
                manager.Synchronize(false);
            }
            catch (Exception ex)
            {
                _logger.Unexpected("ContentTypeManager synchronization failed" + ex.Message);
            }

            LoadManager(manager);

            // Starts hidden; a failed alert attach in a later postback sets it visible.
            errorMsg.Visible = false;
            errorMsg.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_errorMessage;

            // Registers empty blocks under the keys the click handlers use. This point is reached
            // only on the first load, because postbacks return earlier, so on a postback the
            // handler's own registration under the same type and key is the one that renders.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "LoadSettings_OK"
                , ""
                , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
               "LoadSettings_FAILED"
               , ""
               , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "IgnoreSCPLevel_OK"
                , ""
                , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "IgnoreSCPLevel_FAILED"
                , ""
                , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "ClearSettings_OK"
                , ""
                , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "ClearSettings_FAILED"
                , ""
                , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "ResetSettings_OK"
                , ""
                , true);

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                "ResetSettings_FAILED"
                , ""
                , true);
        }

        /// <summary>
        /// Binds the manager's content types to the grid and selects the radio item for its ignore
        /// level; called on first load and after every change so the page shows the manager's state
        /// at that moment.
        /// </summary>
        private void LoadManager(ContentTypeManager ctManager)
        {
            // Headers are set before binding; the grid must have at least two columns, name first
            // and status second.
            sgvContentTypeList.Columns[0].HeaderText = Sysabex_SharepointColumnProtectorPro.AdminAspx_sgvContentTypeList_NameHeader;
            sgvContentTypeList.Columns[1].HeaderText = Sysabex_SharepointColumnProtectorPro.AdminAspx_sgvContentTypeList_StatusHeader;

            sgvContentTypeList.DataSource = ctManager.ContentTypes;

            // A binding error is logged and swallowed, leaving the grid unbound, while the radio
            // selection below is still applied.
            try
            {
                sgvContentTypeList.DataBind();
            }
            catch (Exception ex)
            {
                _logger.Unexpected("DataBind error. ", ex);
            }

            // SelectedValue must match an existing item, for example "SiteAdmin"; ASP.NET throws
            // if no item has that value.
            rblIgnoreSCPSettings.SelectedValue = ctManager.IgnoreSCPLevel.ToString();
        }

        /// <summary>
        /// Runs on every request, first load and postbacks alike, after the click handlers, so
        /// localized texts, button attributes and client script are rebuilt each time rather than
        /// kept in view state.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // sets user guide link depending on whether it exists somewhere in _layouts or not
            string fileUrl = Web.Url + "/_layouts/Sysabex.SharePointColumnProtectorPro/docs/" + UrlHelper.GetUserGuideFileName(Web);
            // The guide is probed with a real HTTP request using the process's default network
            // credentials; any exception, including an error status surfaced as a WebException,
            // selects the fallback link.
            WebRequest request = WebRequest.Create(fileUrl);
            try
            {
                request.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                // The response is closed at once because only reachability matters; leaving it
                // open would hold its connection.
                WebResponse response = request.GetResponse();
                response.Close();
                // On success the link becomes server-relative, built from the same docs folder and
                // file name as the probed absolute URL.
                fileUrl = UrlHelper.GetServerRelativeUrl(Web) + "_layouts/Sysabex.SharePointColumnProtectorPro/docs/" + UrlHelper.GetUserGuideFileName(Web); // successfuly obtained response
            }
            catch (Exception)
            {
                // The fallback is a fixed external address, so a guide link is still rendered when
                // the local file is missing or the probe is refused.
                _logger.Medium("Could not find SCP user guide file on disk");
                fileUrl = @"http://www.guides.example/docs/SCP_2007_-_User_Guide.pdf"; // response failed
            }

            // The format string receives the chosen link as {0} and the guide file name as {1}.
            litPageDesc.Text = string.Format(Sysabex_SharepointColumnProtectorPro.AdminAspx_litPageDesc, fileUrl, UrlHelper.GetUserGuideFileName(Web));
            litPageShortDesc.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_litPageShortDesc;
            litPageTitle.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_litPageTitle;
            litPageTopTitle.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_litPageTitle;
            litPageSectionTitle.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_litSectionPermissions;

            lbnTurnOffAll.ToolTip = Sysabex_SharepointColumnProtectorPro.AdminAspx_lbnTurnOffAllToolTip;
            lbnTurnOnAll.ToolTip = Sysabex_SharepointColumnProtectorPro.AdminAspx_lbnTurnOnAllToolTip;
            lbnTurnOffAll.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_lbnTurnOffAllText;
            lbnTurnOnAll.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_lbnTurnOnAllTextCopy;

            BtnClearSettings.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnClearSettings_Text;
            BtnClearSettings.ToolTip = Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnClearSettings_Tooltip;
            // The onclick returns the confirm function's result; false stops the postback, so
            // declining the dialog leaves the settings untouched.
            BtnClearSettings.Attributes.Add("OnClick", "javascript:return confirmClearSettings();");

            BtnResetSettings.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnResetSettings_Text;
            BtnResetSettings.ToolTip = Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnResetSettings_Tooltip;
            BtnResetSettings.Attributes.Add("OnClick", "javascript:return confirmResetSettings();");

            // Registered once per request under the key "confirmop"; the guard keeps a second call
            // from adding the block again.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("confirmop"))
            {
                // Defines the client functions used by the buttons and the handlers' onload
                // scripts. The confirm functions show the wait panel only when the user agrees.
                // checkIfUploadFile takes the text after the last dot, so "C:\cfg\scp.Xml" gives
                // "Xml", upper-cased to "XML" and accepted, while "scp" with no dot shows message
                // 2 and an empty field shows message 1. UploadFile opens the upload panel,
                // SaveData loads SaveConfiguration.aspx in a frame, and elements are found by
                // fixed IDs.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "confirmop"
                , "function confirmResetSettings(){\r\n" +
                "                    if(confirm('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnResetSettings_Confirmation + "'))                   \r\n" +
                "                    {showWaitDialog(true);return true;}\r\n" +
                "                   return false;\r\n" +
                "                }\r\n" +
                "                function confirmClearSettings(){\r\n" +
                "                    if(confirm('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnClearSettings_Confirmation + "'))                   \r\n" +
                "                    {showWaitDialog(true);return true;}\r\n" +
                "                   return false;\r\n" +
                "                }\r\n" +
                "                function confirmLoadingConfiguration(){\r\n" +
                "                            return confirm('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_BtnLoadSettings_Confirmation + "');\r\n" +
                "                }\r\n" +
                "                function checkIfUploadFile(ctrlID){\r\n" +
                "                        var uploadF = document.getElementById(ctrlID);\r\n" +
                "                        if(uploadF){\r\n" +
                "                            var fullPath = uploadF.value; \r\n" +
                "                            if (fullPath) {\r\n" +
                "                              var dotidx = fullPath.lastIndexOf('.');\r\n" +
                "                              if(dotidx<0){showLoadErrorMsg(2,'');return false;}\r\n" +
                "                              var extension = fullPath.substring(dotidx+1);\r\n" +
                "                              if(extension.toUpperCase() != 'XML'){showLoadErrorMsg(2,'');return false;}\r\n" +
                "                            }else  {showLoadErrorMsg(1,'');return false;}\r\n" +
                "                        }\r\n" +
                "                    showWaitDialog(true);\r\n" +
                "                    return true;\r\n" +
                "                }\r\n" +
                "                function setPagetShotTitle(isuploadcase)\r\n" +
                "                {\r\n" +
                "                   var pagetitle = document.getElementById('" + this.litPageShortDesc.ClientID + "');\r\n" +
                "                   if(pagetitle){\r\n" +
                "                    if(isuploadcase)pagetitle.innerHTML = '" + Sysabex_SharepointColumnProtectorPro.AdminAspx_litPageShortDescLoad + "';\r\n" +
                "                    else pagetitle.innerHTML = '" + Sysabex_SharepointColumnProtectorPro.AdminAspx_litPageShortDesc + "';\r\n" +
                "                   }\r\n" +
                "                }\r\n" +
                "                function UploadFile(ask,show) {\r\n" +
                "                        try {\r\n" +
                "                            if (ask){\r\n" +
                "                                if (confirmLoadingConfiguration()) {\r\n" +
                "                                    document.getElementById('divUploadFile').style.display = 'block';\r\n" +
                "                                    setPagetShotTitle(true);\r\n" +
                "                                    var err = document.getElementById('errorMsg');\r\n" +
                "                                    if(err){ err.style.display = 'none';}\r\n" +
                "                                }\r\n" +
                "                            }else{\r\n" +
                "                                    if(show)document.getElementById('divUploadFile').style.display = 'block';\r\n" +
                "                                    setPagetShotTitle(true);\r\n" +
                "                                    var err = document.getElementById('errorMsg');\r\n" +
                "                                    if(err){ err.style.display = 'none';}\r\n" +
                "                                }\r\n" +
                "                            scrollToTop();\r\n" +
                "                        } catch (ex) { }\r\n" +
                "                    }\r\n" +
                "                    function scrollToTop() {\r\n" +
                "                      var scrOfX = 0, scrOfY = 0;\r\n" +
                "                      if( typeof( window.pageYOffset ) == 'number' ) {\r\n" +
                "                        //Netscape compliant\r\n" +
                "                        window.pageYOffset=scrOfY;\r\n" +
                "                        window.pageXOffset=scrOfX;\r\n" +
                "                      } else if( document.body && ( document.body.scrollLeft || document.body.scrollTop ) ) {\r\n" +
                "                        //DOM compliant\r\n" +
                "                        document.body.scrollTop=scrOfY;\r\n" +
                "                        document.body.scrollLeft=scrOfX;\r\n" +
                "                      } else if( document.documentElement && ( document.documentElement.scrollLeft || document.documentElement.scrollTop ) ) {\r\n" +
                "                        //IE6 standards compliant mode\r\n" +
                "                        document.documentElement.scrollTop=scrOfY;\r\n" +
                "                        document.documentElement.scrollLeft=scrOfX;\r\n" +
                "                      }\r\n" +
                "                    }\r\n" +
                "                    function CancelLoad() {\r\n" +
                "                        try {\r\n" +
                "                            document.getElementById('divUploadFile').style.display = 'none';\r\n" +
                "                            setPagetShotTitle(false);\r\n" +
                "                            var err = document.getElementById('errorMsg');\r\n" +
                "                            if(err){ err.style.display = 'none';}\r\n" +
                "                          } catch (ex) { }\r\n" +
                "                      }\r\n" +
                "                    function showLoadErrorMsg(msgtype,txt)\r\n" +
                "                    {\r\n" +
                "                        var err = document.getElementById('errorMsg');\r\n" +
                "                        if(err){\r\n" +
                "                         err.style.display = 'block';\r\n" +
                "                            switch(msgtype)\r\n" +
                "                            {\r\n" +
                "                                case 1:err.innerHTML='" + Sysabex_SharepointColumnProtectorPro.AdminAspx_UploadErrorEmpty + "';break;//empty\r\n" +
                "                                case 2:err.innerHTML='" + Sysabex_SharepointColumnProtectorPro.AdminAspx_UploadErrorExtention + "';break;//wrong format\r\n" +
                "                                default:err.innerHTML=txt; break;\r\n" +
                "                            }\r\n" +
                "                        }\r\n" +
                "                    }\r\n" +
                "                    function CancelSave() {\r\n" +
                "                        var saveif = document.getElementById('ifSaveFile');\r\n" +
                "                        saveif.src = '';\r\n" +
                "                           \r\n" +
                "                    }\r\n" +
                "                    function SaveData() {\r\n" +
                "                        var saveif = document.getElementById('ifSaveFile');\r\n" +
                "                       \r\n" +
                "                        var result = window.location.href.replace('admin.aspx', 'SaveConfiguration.aspx');\r\n" +
                "                        var res = \"<iframe src='\" + result + \"' width='100%' height='100%'></iframe>\";\r\n" +
                "                        saveif.innerHTML = res;\r\n" +
                "                    }\r\n" +
                "            function showWaitDialog(show)\r\n" +
                "            {\r\n" +
                "              var divWait = document.getElementById('divProgress');\r\n" +
                "              if(divWait){\r\n" +
                "                if(show)  divWait.style.display = 'block';\r\n" +
                "                else divWait.style.display = 'none';\r\n" +
                "                }\r\n" +
                "            }\r\n" +
                "           "
                , true);
            }

            // Returning false from the client check cancels the postback, so an empty or non-XML
            // choice never reaches BtnLoadSettings_Click; when it returns true the normal postback
            // script runs.
            BtnLoadSettings.OnClientClick = "if(!checkIfUploadFile('" + btnFileUpload.ClientID + "'))return false;";

            // Shows the wait panel while the ignore-level postback runs; the handler's onload
            // script hides it again.
            BtnIgnoreSCPLevel.Attributes.Add("OnClick", "javascript:showWaitDialog(true);");

            // Only these four actions are disabled; loading a settings file and changing the
            // ignore level stay available.
            if (!Valid)
            {
                lbnTurnOffAll.Enabled = false;
                lbnTurnOnAll.Enabled = false;
                BtnResetSettings.Enabled = false;
                BtnClearSettings.Enabled = false;
            }

            litIgnoreSCPSectionTitle.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_litIgnoreSCPSectionTitle_Text;
            litIgnoreSCPSectionDesc.Text = Sysabex_SharepointColumnProtectorPro.AdminAspx_litIgnoreSCPSectionDesc_Text;

            // FindByValue returns null for a missing value, so the radio list must hold items with
            // exactly these three enum names or these assignments throw.
            rblIgnoreSCPSettings.Items.FindByValue(Business.IgnoreSCPLevel.ManageList.ToString()).Text = Sysabex_SharepointColumnProtectorPro.IgnoreSCPLevels_ManageListText;
            rblIgnoreSCPSettings.Items.FindByValue(Business.IgnoreSCPLevel.SiteAdmin.ToString()).Text = Sysabex_SharepointColumnProtectorPro.IgnoreSCPLevels_SiteAdminText;
            rblIgnoreSCPSettings.Items.FindByValue(Business.IgnoreSCPLevel.None.ToString()).Text = Sysabex_SharepointColumnProtectorPro.IgnoreSCPLevels_None;

        }

        /// <summary>
        /// Left empty; rows render as bound with no per-row changes.
        /// </summary>
        protected void sgvContentTypeList_OnRowDataBound(object o, GridViewRowEventArgs e)
        { }

        /// <summary>
        /// Handles only the SwitchPermissions command; any other command name returns without
        /// touching the configuration.
        /// </summary>
        protected void sgvContentTypeList_OnRowCommand(object o, GridViewCommandEventArgs e)
        {
            if (e.CommandName != "SwitchPermissions")
                return;
            
            ContentTypeManager manager = new ContentTypeManager(Web, _listId);
            manager.CheckUserPermissions = false;
            manager.LoadConfiguration();

            LinkButton lkb = (LinkButton)e.CommandSource;
            // The new status comes from the clicked link's text: true when it equals
            // ContentType_AvailableOffActionText ignoring case, false for any other text, so the
            // link text and that resource must stay in step.
            bool newStatus = String.Compare(lkb.Text, Sysabex_SharepointColumnProtectorPro.ContentType_AvailableOffActionText, true) == 0;
            // CommandArgument carries the row's content type identifier, which selects the entry
            // whose availability changes.
            manager.UpdateAvailablity(e.CommandArgument.ToString(), newStatus);

            // The configuration is read again after the update, so SetEnabled and the rebind below
            // work from the state as stored after the change.
            manager.LoadConfiguration();
            manager.SetEnabled(newStatus);

            LoadManager(manager);
        }

        /// <summary>
        /// Chooses at most one license message and shows it with the buy link; the developer row is
        /// independent and can appear alongside a message. Checks run in the order trial, Incorrect
        /// flag, known expiry count, and the first two return once handled.
        /// </summary>
        private void CheckSCPLicense()
        {
            SCPLicense scpLicense = SCPLicense.CheckLicense();
            if (scpLicense.IsDeveloper)
            {
                tblRowLicenseInfo.Visible = true;
                tblRowDeveloperVersion.Visible = true;
                lblDeveloperVersion.Text = Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseDeveloperVersion;
                tblSCPLicense.Visible = true;
            }

            if (scpLicense.IsTrial)
            {
                // An expired trial shows the expired text; any other trial state formats the days
                // left, so a count of 5 gives the will-expire text with "5".
                if (scpLicense.License == SCPExistence.TrialExpired)
                {
                    ShowLicenseMessage(Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseTrialExpired);
                    ShowLicenseSolveProblem();
                }
                else
                {
                    ShowLicenseMessage(string.Format(Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseWillExpire, scpLicense.DaysToLicenseExpire.ToString()));
                    ShowLicenseSolveProblem();
                }
                return;
            }

            // License is tested as a bit flag: the branch runs when every bit of Incorrect is set,
            // even if other bits are set as well.
            if ((scpLicense.License & SCPExistence.Incorrect) == SCPExistence.Incorrect)
            {
                // A known count of exactly zero gives the expired text; a null count or any other
                // number gives the not-valid text.
                if (scpLicense.DaysToLicenseExpire == 0 && scpLicense.DaysToLicenseExpire != null)
                {
                    ShowLicenseMessage(Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseExpired);
                    ShowLicenseSolveProblem();
                }
                else
                {
                    ShowLicenseMessage(Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseNoValid);
                    ShowLicenseSolveProblem();
                }
                return;
            }
            // Reached only for non-trial licenses without the Incorrect flag; a null count here
            // means no license message at all.
            if (scpLicense.DaysToLicenseExpire != null)
            {
                ShowLicenseMessage(string.Format(Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseWillExpire, scpLicense.DaysToLicenseExpire.ToString()));
                ShowLicenseSolveProblem();
            }
        }

        /// <summary>
        /// Fills the expiry row and calls ShowLicenseInfo, so every message also brings the license
        /// table and buy link into view.
        /// </summary>
        private void ShowLicenseMessage(string message)
        {
            tblRowLicenseExpire.Visible = true;
            lblLicenseWillExpire.Text = message;
            lblLicenseWillExpire.Visible = true;
            ShowLicenseInfo();
        }

        /// <summary>
        /// Makes the license table and its info and expiry rows visible, and takes both the buy
        /// link's text and its target from resources.
        /// </summary>
        private void ShowLicenseInfo()
        {
            tblRowLicenseInfo.Visible = true;
            tblRowLicenseExpire.Visible = true;
            lnkLicenseBuy.Text = Sysabex_SharepointColumnProtectorPro.WBAdministration_BuyLicense;
            lnkLicenseBuy.NavigateUrl = Sysabex_SharepointColumnProtectorPro.WBAdministration_BuyLicenseNavigateTo;
            tblSCPLicense.Visible = true;
        }

        /// <summary>
        /// Shows the extra help row; every caller in CheckSCPLicense pairs it with
        /// ShowLicenseMessage.
        /// </summary>
        private void ShowLicenseSolveProblem()
        {
            tblSolveProblem.Visible = true;
            lblSolveProblem.Text = Sysabex_SharepointColumnProtectorPro.WBAdministration_LicenseSolveProblem;
        }

        /// <summary>
        /// Shared by the turn-on and turn-off links, which differ only in CommandArgument; the
        /// value must parse as a boolean ("True" or "false" in any case) or bool.Parse throws
        /// before anything changes.
        /// </summary>
        protected void lbnTurnAll_Click(object o, EventArgs e)
        {
            LinkButton lkb = (LinkButton)o;
            bool newStatus = bool.Parse(lkb.CommandArgument);

            ContentTypeManager ctManager = new ContentTypeManager(Web, _listId);
            ctManager.CheckUserPermissions = false;

            // Load, change every availability and the enabled flag, then load again; the alert
            // work below reads the reloaded state through IsScpOn.
            ctManager.LoadConfiguration();
            ctManager.UpdateAvailablity(newStatus);
            ctManager.Enabled = newStatus;
            ctManager.LoadConfiguration();

            // The site and web are reopened by ID inside the elevated delegate so the alert
            // changes run under the elevated identity; the page's Web keeps the current user's
            // identity.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite curSite = new SPSite(Web.Site.ID))
                {
                    curSite.AllowUnsafeUpdates = true;
                    using (SPWeb curWeb = curSite.OpenWeb(Web.ID))
                    {
                        curWeb.AllowUnsafeUpdates = true;
                        // Alerts follow the resulting on/off state from IsScpOn rather than
                        // newStatus directly: when it reports on they are attached, and a failed
                        // attach reveals errorMsg; otherwise they are detached.
                        if (ctManager.IsScpOn(false))
                        {
                            if (!ctManager.TryToAttachAlerts(curWeb))
                                errorMsg.Visible = true;
                        }
                        else
                            ctManager.TryToDettachAlerts(curWeb);
                        curWeb.AllowUnsafeUpdates = true;
                    }
                    curSite.AllowUnsafeUpdates = false;
                }
            });

            // Rebinding runs after the elevated block, so the grid shows the manager after both
            // the configuration change and the alert update.
            LoadManager(ctManager);
        }

        /// <summary>
        /// Builds, for one content type ID, the link to ContentType.aspx; the query carries the
        /// list ID, the given ID as ctId and this page's absolute URL as Source.
        /// </summary>
        protected String GetNavigateUrl(String contentTypeId)
        {
            string baseUrl = UrlHelper.GetAbsoluteUrl(Web, Context, true);
            return UrlHelper.CreateQueryUrl(UrlHelper.GetServerRelativeUrl(Web) + "_layouts/Sysabex.SharePointColumnProtectorPro/ContentType.aspx",
                                    new KeyValuePair<string, string>[] {
                                        new KeyValuePair<string,string>("List", this._listId.ToString()),
                                        new KeyValuePair<string,string>("ctId", contentTypeId),
                                        new KeyValuePair<string,string>("Source", baseUrl)});
        }

        /// <summary>
        /// Applies the radio list's ignore level with elevated privileges, then attaches or
        /// detaches alerts as lbnTurnAll_Click does. Any exception is caught, logged and reported
        /// through an onload alert; the grid is not rebound here.
        /// </summary>
        protected void BtnIgnoreSCPLevel_Click(object o, EventArgs e)
        {
            SPSecurity.CodeToRunElevated cre = null;
            try
            {
                if (cre == null)
                {
                    cre = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        ContentTypeManager manager = new ContentTypeManager(Web, _listId);
                        manager.CheckUserPermissions = false;

                        // The selected value must name an IgnoreSCPLevel member, for example
                        // "ManageList"; otherwise Enum.Parse throws inside the delegate and the
                        // catch below reports failure.
                        manager.Update((IgnoreSCPLevel)Enum.Parse(typeof(IgnoreSCPLevel), rblIgnoreSCPSettings.SelectedValue));
                        using (SPSite curSite = new SPSite(Web.Site.ID))
                        {
                            curSite.AllowUnsafeUpdates = true;
                            using (SPWeb curWeb = curSite.OpenWeb(Web.ID))
                            {
                                curWeb.AllowUnsafeUpdates = true;
                                if (manager.IsScpOn(false))
                                {
                                    if (!manager.TryToAttachAlerts(curWeb))
                                        errorMsg.Visible = true;
                                }
                                else
                                    manager.TryToDettachAlerts(curWeb);
                                curWeb.AllowUnsafeUpdates = false;
                            }
                            curSite.AllowUnsafeUpdates = false;
                        }
                    });
                }

                // The delegate runs synchronously, so when this call returns the level is saved
                // and alerts are updated; an exception thrown inside reaches the catch below.
                SPSecurity.RunWithElevatedPrivileges(cre);

                // The onload script hides the wait panel shown by the button's onclick, then
                // alerts the result.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "IgnoreSCPLevel_OK"
                    , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationComplitedSuccessfullyMsg + "');}"
                    , true);
            }
            catch (Exception ex)
            {
                _logger.Unexpected("Some errors occured while trying to set ignore SCP settings level. ", ex);
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "IgnoreSCPLevel_OK"
                    , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationFailedMsg + "');}"
                    , true);
            }
        }

        /// <summary>
        /// Returns to the Source query value only when IsLocalRedirectUrl accepts it, otherwise to
        /// the list's default view. Passing false to Response.Redirect lets the page lifecycle
        /// continue instead of ending the response at once; new hides a base member of the same
        /// name.
        /// </summary>
        protected new void BtnOk_Click(object o, EventArgs e)
        {
            string source = Request.QueryString["Source"];
            if (source == null || !IsLocalRedirectUrl(source))
                Response.Redirect(SPHttpUtility.UrlPathEncode(list.DefaultViewUrl, true), false);
            else
                Response.Redirect(source, false);
        }

        /// <summary>
        /// Accepts absolute http or https URLs on the request's host and relative URLs without a
        /// scheme. For example "//other.host/x" and "\\share" fail the prefix test, "javascript:x"
        /// parses as absolute with a non-http scheme and is refused, and "Lists/Docs/AllItems.aspx"
        /// gives head "Lists" with no colon and is accepted.
        /// </summary>
        private bool IsLocalRedirectUrl(string url)
        {
            // Leading and trailing whitespace is removed first, so " //other.host" is caught by
            // the prefix test like "//other.host".
            string value = url.Trim();
            // Protocol-relative and UNC-style prefixes, in any mix of slashes and backslashes, are
            // refused before parsing because browsers can read them as a reference to another
            // host.
            if (value.StartsWith("//") || value.StartsWith("\\\\") || value.StartsWith("/\\") || value.StartsWith("\\/"))
                return false;

            Uri target;
            if (Uri.TryCreate(value, UriKind.Absolute, out target))
            {
                // Host comparison ignores case, so "HOST" and "host" match; the port is not
                // compared.
                return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }

            // The part before the first slash, question mark or hash is checked for a colon, so
            // any value whose first segment holds a colon is refused even when it did not parse as
            // an absolute URI.
            int end = value.IndexOfAny(new char[] { '/', '?', '#' });
            string head = end < 0 ? value : value.Substring(0, end);
            return head.IndexOf(':') < 0 && Uri.TryCreate(value, UriKind.Relative, out target);
        }

        /// <summary>
        /// Replaces the list's settings from an uploaded file. A missing posted file returns with
        /// no script; a false result reopens the upload panel with the failure text; an exception
        /// shows the format error text. Both failure paths register under the LoadSettings_FAILED
        /// key and alert.
        /// </summary>
        protected void BtnLoadSettings_Click(object o, EventArgs e)
        {
            try
            {
                if (btnFileUpload.PostedFile == null)
                    return;

                ContentTypeManager manager = new ContentTypeManager(Web, _listId);
                manager.CheckUserPermissions = false;

                string oldUrl = manager.FileUrl;

                // PermissionManager reads the posted file's stream into the manager; only a true
                // result rebinds the grid, so on failure the page keeps the previous binding.
                if (PermissionManager.LoadConfiguration(manager, btnFileUpload.PostedFile.InputStream))
                {
                    LoadManager(manager);
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                        "LoadSettings_OK"
                        , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationComplitedSuccessfullyMsg + "');}"
                        , true);
                }
                else
                {
                    _logger.Medium("Some errors occured while trying to load SCP settings. ");
                    // UploadFile(false,true) reopens the upload panel without asking again, and
                    // showLoadErrorMsg with -1 takes its default branch and shows the given text.
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                        "LoadSettings_FAILED"
                        , "window.onload = function(){showWaitDialog(false);UploadFile(false,true);showLoadErrorMsg(-1,'" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationFailedMsg + "');alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationFailedMsg + "');}"
                        , true);
                }

            }
            catch (Exception ex)
            {
                _logger.Unexpected("Some errors occured while trying to clear SCP settings. ", ex);
                // Differs from the false-result path only in the text placed in the error element
                // and in logging the exception.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "LoadSettings_FAILED"
                    , "window.onload = function(){showWaitDialog(false);UploadFile(false,true);showLoadErrorMsg(-1,'" + Sysabex_SharepointColumnProtectorPro.AdminAspx_UploadErrorFormat + "');alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationFailedMsg + "');}"
                    , true);
            }
        }

        /// <summary>
        /// Clears the settings through ResetSettings(false), turns protection off and detaches
        /// alerts, then rebinds. Unlike lbnTurnAll_Click this runs without elevated privileges,
        /// under the current user's identity; both outcomes are reported through an onload alert.
        /// </summary>
        protected void BtnClearSettings_Click(object o, EventArgs e)
        {
            try
            {
                // Unsafe updates are allowed on the reopened site and web for the changes below
                // and switched back to false before each object is disposed.
                using (SPSite curSite = new SPSite(Web.Site.ID))
                {
                    curSite.AllowUnsafeUpdates = true;
                    using (SPWeb curWeb = curSite.OpenWeb(Web.ID))
                    {
                        curWeb.AllowUnsafeUpdates = true;
                        // The manager is built from the page's Web, while curWeb, opened from the
                        // same site and web IDs, is what TryToDettachAlerts receives.
                        ContentTypeManager manager = new ContentTypeManager(Web, _listId);
                        manager.CheckUserPermissions = false;
                        manager.ResetSettings(false);
                        // Enabled is set false after both clear and reset, so either action leaves
                        // protection switched off.
                        manager.Enabled = false;

                        manager.TryToDettachAlerts(curWeb);
                        LoadManager(manager);
                        curWeb.AllowUnsafeUpdates = false;
                    }
                    curSite.AllowUnsafeUpdates = false;
                }
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "ClearSettings_OK"
                    , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationComplitedSuccessfullyMsg + "');}"
                    , true);
            }
            catch (Exception ex)
            {
                _logger.Unexpected("Some errors occured while trying to clear SCP settings. ", ex);
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "ClearSettings_FAILED"
                    , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationFailedMsg + "');}"
                    , true);
            }
        }

        /// <summary>
        /// Same sequence as BtnClearSettings_Click except that ResetSettings receives true; the log
        /// text and script keys use the ResetSettings names.
        /// </summary>
        protected void BtnResetSettings_Click(object o, EventArgs e)
        {
            try
            {
                using (SPSite curSite = new SPSite(Web.Site.ID))
                {
                    curSite.AllowUnsafeUpdates = true;
                    using (SPWeb curWeb = curSite.OpenWeb(Web.ID))
                    {
                        curWeb.AllowUnsafeUpdates = true;
                        ContentTypeManager manager = new ContentTypeManager(Web, _listId);

                        manager.CheckUserPermissions = false;
                        // The true argument is the only difference from the clear action; what it
                        // selects is decided inside ContentTypeManager.
                        manager.ResetSettings(true);
                        manager.Enabled = false;

                        manager.TryToDettachAlerts(curWeb);
                        LoadManager(manager);
                        curWeb.AllowUnsafeUpdates = false;
                    }
                    curSite.AllowUnsafeUpdates = false;
                }
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "ResetSettings_OK"
                    , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationComplitedSuccessfullyMsg + "');}"
                    , true);
            }
            catch (Exception ex)
            {
                _logger.Unexpected("Some errors occured while trying to reset SCP settings to list definition. ", ex);
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    "ResetSettings_FAILED"
                    , "window.onload = function(){showWaitDialog(false);alert('" + Sysabex_SharepointColumnProtectorPro.AdminAspx_OperationFailedMsg + "');}"
                    , true);
            }
        }
    }
}
