/*
 * Tests the column protector end to end. Page and SOAP tests call one portal, which the Host
 * fixture starts once for the whole class with the feature installed and activated. The in-process
 * tests instead reset a sample farm for each test through Manager. Their state is built in order:
 * Manager loads and synchronizes the Invoices configuration, TurnAllOn enables protection, and
 * SetColumn saves per-column accounts. Rights or GetDeniedFields then reads the outcome through a
 * manager bound to one user and content type. With no licence present, pages are expected to stop
 * at SCPLicense.CheckLicense and services to pass every column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.SharePoint;
using Sysabex.SharePointColumnProtectorPro.Business;
using Xunit;
using static Sysabex.Tests.WorkflowActivitiesTests;

namespace Sysabex.Tests
{
    /// <summary>The column protector's feature, pages and configuration on the Invoices list, which has two content types.</summary>
    public class ColumnProtectorTests : IClassFixture<ColumnProtectorTests.Host>
    {
        /// <summary>
        /// Feature id used in every host command line, and searched for in the saved farm file.
        /// </summary>
        internal const string Feature = "49ebe7f8-555e-48a8-a431-d3190785f261";
        private const string Pages = "http://127.0.0.1:8081/_layouts/Sysabex.SharePointColumnProtectorPro/";
        /// <summary>
        /// The Invoice and CreditNote content type ids differ only in their last hex digit; the
        /// list reports them in this order, as the content-type test asserts.
        /// </summary>
        private const string Invoice = "0x01008A1B2C3D4E5F60718293A4B5C6D7E8F9";
        private const string CreditNote = "0x01008A1B2C3D4E5F60718293A4B5C6D7E8FA";

        /// <summary>
        /// xUnit creates one Host per test class and hands the same instance to every test. The
        /// portal is installed and activated only once, so a test that changes its farm files must
        /// work on a copy in its own folder.
        /// </summary>
        public class Host : ServedFarm
        {
            public Host()
                : base("feature install " + Feature + " then feature activate " + Feature + " http://127.0.0.1:8081")
            {
            }
        }

        private readonly Host served;

        public ColumnProtectorTests(Host served)
        {
            this.served = served;
        }

        /// <summary>A manager of the Invoices list in a request of the user, on a fresh sample farm.</summary>
        private static ContentTypeManager Manager(string login)
        {
            // The farm is reset before the request is set up, so configuration saved by an earlier
            // test does not leak in; SPContext.Current is only valid after the request call.
            Stands.UseSampleFarm();
            Stands.Request("http://127.0.0.1:8081/Lists/Invoices/AllItems.aspx", login);
            var manager = new ContentTypeManager(SPContext.Current.Web, Invoices) { CheckUserPermissions = false };
            // The configuration is loaded before Synchronize so that synchronizing works on the
            // stored settings rather than on an empty manager.
            manager.LoadConfiguration();
            manager.Synchronize(false);
            return manager;
        }

        /// <summary>Turns protection on for every content type and the list, as the admin page's link does.</summary>
        private static void TurnAllOn(ContentTypeManager manager)
        {
            // Availability is switched on before Enabled is set. The configuration is then
            // reloaded so the manager sees what was just stored, and only after that are alerts
            // attached. The content-type test shows the list's alert template becoming
            // GenericListSCP at this step.
            manager.UpdateAvailablity(true);
            manager.Enabled = true;
            manager.LoadConfiguration();
            Assert.True(manager.TryToAttachAlerts(SPContext.Current.Web));
        }

        /// <summary>Saves the columns' members for the invoice content type as the content-type page does.</summary>
        private static void SetColumn(ContentTypeManager manager, string column, string edit, string display, string deny)
        {
            // Single throws if the column is missing or listed twice, so a typo in a column name
            // fails the test here. The replacement keeps the row's position and ColumnID, changing
            // only the three comma-separated account lists, and the whole list is saved at once.
            // The saved-configuration test shows that this save writes the file at
            // manager.FileUrl.
            List<ColumnPermission> rows = manager.Get(Invoice);
            ColumnPermission row = rows.Single(r => r.ColumnName == column);
            rows[rows.IndexOf(row)] = new ColumnPermission(column, row.ColumnID, edit, display, deny, false, -1);
            manager.Update(rows, Invoice);
        }

        /// <summary>Whether the user may see and edit the column, as the forms ask.</summary>
        private static string Rights(string login, string column)
        {
            SPWeb web = SPContext.Current.Web;
            SPUser user = web.SiteUsers[login];
            // A fresh manager is bound to this user and the invoice content type, so each call
            // sees the configuration as saved, not a cached one. The result reads, for example,
            // "see,-" when the column is visible but not editable, and "-,-" when it is denied.
            var manager = new ContentTypeManager(web, Invoices, user, Invoice);
            SPField field = web.Lists[Invoices].Fields.GetFieldByInternalName(column);
            return (manager.Display(field, user) ? "see" : "-") + "," + (manager.Edit(field, user) ? "edit" : "-");
        }

        /// <summary>A SOAP call to a web service of the served portal.</summary>
        private static string Soap(string service, string space, string method, string parameters)
        {
            return ServedFarm.Soap("http://127.0.0.1:8081/_vti_bin/" + service, space, method, parameters);
        }

        [Fact]
        public void FeatureInstall_SwapsTheListServices_AndActivationTurnsOnTheSite()
        {
            // Works in its own folder with a copy of the stub farm file, so installing and
            // uninstalling here leaves the shared fixture's farm untouched.
            string folder = served.Folder + "-install";
            Directory.CreateDirectory(folder);
            string farm = Path.Combine(folder, "farm.xml");
            File.Copy(Path.Combine(Stands.Root, "stubs", "farm.xml"), farm);
            string isapi = Path.Combine(folder, "hive", "ISAPI", "Lists.asmx");
            using (Process host = Stands.Start("SharePointHost.exe", "feature install " + Feature + " then feature activate " + Feature + " http://127.0.0.1:8081 --save " + farm, farm, folder))
            {
                // ReadToEnd returns only once the host closes its output, so the files checked
                // below are complete when read.
                Assert.Contains("Feature " + Feature + " activated.", host.StandardOutput.ReadToEnd());
            }
            // Activation replaces the service class in the hive's Lists.asmx; uninstalling must
            // restore the stock SoapServer class and remove the backup copy it made.
            Assert.Contains("Sysabex.SharePointColumnProtectorPro.Business.Lists", File.ReadAllText(isapi));
            Assert.Contains("Feature Id=\"" + Feature + "\"", File.ReadAllText(farm));
            using (Process host = Stands.Start("SharePointHost.exe", "feature deactivate " + Feature + " http://127.0.0.1:8081 then feature uninstall " + Feature, farm, folder))
            {
                Assert.Contains("Feature " + Feature + " uninstalled.", host.StandardOutput.ReadToEnd());
            }
            Assert.Contains("Microsoft.SharePoint.SoapServer.Lists,stssoap", File.ReadAllText(isapi));
            Assert.False(File.Exists(isapi + ".backup"));
        }

        [Fact]
        public void AdminAndDownloadPages_StopAtTheLicenceCheck()
        {
            HttpStatusCode status;
            string page = ServedFarm.Get(Pages + "admin.aspx?List=" + Invoices + "&Source=/Lists/Invoices", out status);
            // Without a licence both pages fail with a server error, and the error page's stack
            // names the licence check.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("ClientLicensingException", page);
            Assert.Contains("SCPLicense.CheckLicense", page);
            page = ServedFarm.Get(Pages + "SaveConfiguration.aspx?List=" + Invoices, out status);
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("SCPLicense.CheckLicense", page);
        }

        [Fact]
        public void ContentTypePage_ShowsEachColumnWithItsPickers_AndDisablesSavingWithoutALicence()
        {
            HttpStatusCode status;
            string page = ServedFarm.Get(Pages + "ContentType.aspx?List=" + Invoices + "&ctId=" + CreditNote + "&Source=/Lists/Invoices", out status);
            Assert.Equal(HttpStatusCode.OK, status);
            // The CreditNote page prefills the edit picker with the default accounts, shows the
            // Paid column, and disables OK because there is no licence.
            Assert.Contains("perAllowEdit\" value=\"Approvers,Accountants\"", page);
            Assert.Contains("Paid", page);
            Assert.Contains("name=\"btnOk\" value=\"OK\" disabled=\"disabled\"", page);
        }

        [Fact]
        public void SwitchingAContentTypeOff_KeepsTheOtherOn_AndIgnoreLevelIsStored()
        {
            ContentTypeManager manager = Manager("dp\\jan.kowalski");
            Assert.Equal(new[] { Invoice, CreditNote }, manager.ContentTypes.Select(c => c.Id).ToArray());
            TurnAllOn(manager);
            Assert.Equal("SPAlertTemplateType.GenericListSCP", SPContext.Current.Web.Lists[Invoices].AlertTemplate.Name);
            // Only CreditNote is switched off. After the reload, SetEnabled(false) leaves the
            // manager enabled, because Invoice is still available.
            manager.UpdateAvailablity(CreditNote, false);
            manager.LoadConfiguration();
            manager.SetEnabled(false);
            Assert.Equal(new[] { true, false }, manager.ContentTypes.Select(c => c.Available).ToArray());
            Assert.True(manager.Enabled);
            manager.Update(IgnoreSCPLevel.SiteAdmin);
            // A new manager re-reads the stored configuration, proving that the ignore level and
            // availability were persisted and not just held in memory.
            manager = new ContentTypeManager(SPContext.Current.Web, Invoices) { CheckUserPermissions = false };
            manager.LoadConfiguration();
            Assert.Equal(IgnoreSCPLevel.SiteAdmin, manager.IgnoreSCPLevel);
            Assert.False(manager.ContentTypes[1].Available);
        }

        [Fact]
        public void SavedConfiguration_LoadsBackAfterClearing_AndAnotherListsIsRefused()
        {
            ContentTypeManager manager = Manager("dp\\jan.kowalski");
            SetColumn(manager, "Amount", "dp\\anna.nowak", "", "dp\\piotr.zielinski");
            // The saved file's bytes are captured before the reset, and are later fed back as if
            // uploaded.
            byte[] saved = SPContext.Current.Web.GetFile(manager.FileUrl).OpenBinary();
            // ResetSettings(false) empties the account lists, while ResetSettings(true) restores
            // the defaults "Approvers,Accountants".
            manager.ResetSettings(false);
            Assert.Equal("", manager.Get(Invoice).Single(r => r.ColumnName == "Amount").EditCommaSeparatedAccounts);
            Assert.True(PermissionManager.LoadConfiguration(manager, new MemoryStream(saved)));
            ColumnPermission amount = manager.Get(Invoice).Single(r => r.ColumnName == "Amount");
            Assert.Equal("dp\\anna.nowak", amount.EditCommaSeparatedAccounts);
            Assert.Equal("dp\\piotr.zielinski", amount.DenyCommaSeparatedAccounts);
            manager.ResetSettings(true);
            Assert.Equal("Approvers,Accountants", manager.Get(Invoice).Single(r => r.ColumnName == "Amount").EditCommaSeparatedAccounts);

            // A second list of the same web: the same saved file is refused there, so a
            // configuration only loads into the list it came from.
            var archive = new ContentTypeManager(SPContext.Current.Web, new Guid("9a4d1e6c-3b8f-4702-a5c9-e1f7b3d2c680")) { CheckUserPermissions = false };
            archive.LoadConfiguration();
            archive.Synchronize(false);
            Assert.False(PermissionManager.LoadConfiguration(archive, new MemoryStream(saved)));
        }

        [Fact]
        public void ColumnRights_DenyWins_EditImpliesSee_GroupsCount_AndTheIgnoreLevelBypasses()
        {
            ContentTypeManager manager = Manager("dp\\jan.kowalski");
            TurnAllOn(manager);
            manager.Update(IgnoreSCPLevel.None);
            // Amount: one account may edit, that account and the Accountants group may see, and a
            // third account is denied. Status: only the Approvers group may see. Title is left
            // unconfigured and stays open to everyone.
            SetColumn(manager, "Amount", "dp\\anna.nowak", "dp\\anna.nowak,Accountants", "dp\\piotr.zielinski");
            SetColumn(manager, "Status", "", "Approvers", "");
            // The editor also sees Amount. The denied account gets nothing on Amount even though
            // it is unrestricted on Title. The requesting account, which is in neither Status
            // list, gets nothing on Status.
            Assert.Equal("see,edit", Rights("dp\\anna.nowak", "Amount"));
            Assert.Equal("-,-", Rights("dp\\piotr.zielinski", "Amount"));
            Assert.Equal("see,-", Rights("dp\\anna.nowak", "Status"));
            Assert.Equal("-,-", Rights("dp\\jan.kowalski", "Status"));
            Assert.Equal("see,edit", Rights("dp\\piotr.zielinski", "Title"));

            // At the SiteAdmin level the requesting account bypasses the rules while the denied
            // account is still blocked. At ManageList the denied account bypasses them, yet the
            // editor stays limited to seeing Status.
            manager.Update(IgnoreSCPLevel.SiteAdmin);
            Assert.Equal("see,edit", Rights("dp\\jan.kowalski", "Status"));
            Assert.Equal("-,-", Rights("dp\\piotr.zielinski", "Amount"));
            manager.Update(IgnoreSCPLevel.ManageList);
            Assert.Equal("see,edit", Rights("dp\\piotr.zielinski", "Amount"));
            Assert.Equal("see,-", Rights("dp\\anna.nowak", "Status"));
        }

        [Fact]
        public void ListsAndViewsServices_AreTheProtectors_AndWithoutALicencePassEveryColumn()
        {
            Assert.Contains("Sysabex.SharePointColumnProtectorPro.Business.Lists", File.ReadAllText(Path.Combine(served.Folder, "hive", "ISAPI", "Lists.asmx")));
            const string Lists = "http://schemas.microsoft.com/sharepoint/soap/";
            // With no licence the swapped Lists service returns the Amount value unfiltered. Only
            // the requested view fields come back, hence no ows_Status, and GetList marks no field
            // hidden.
            string answer = Soap("Lists.asmx", Lists, "GetListItems", "<listName>Invoices</listName><viewFields><ViewFields><FieldRef Name=\"Amount\" /></ViewFields></viewFields>");
            Assert.Contains("ows_Amount=\"120.5\"", answer);
            Assert.DoesNotContain("ows_Status", answer);
            answer = Soap("Lists.asmx", Lists, "GetList", "<listName>Invoices</listName>");
            Assert.Contains("Name=\"Amount\"", answer);
            Assert.DoesNotContain("Hidden=", answer);
            Assert.Contains("Sysabex.SharePointColumnProtectorPro.Business.Views", File.ReadAllText(Path.Combine(served.Folder, "hive", "ISAPI", "Views.asmx")));
            Assert.Contains("<GetViewResult><View Name=\"Invoices\"", Soap("Views.asmx", Lists, "GetView", "<listName>Invoices</listName><viewName />"));
        }

        [Fact]
        public void VisibleFieldsService_AnswersNotInstalledWithoutALicence()
        {
            // The parameter name contenTypeId is spelled as the service expects; answering
            // NotInstalled with an empty HiddenFields is the no-licence reply.
            string answer = Soap("Sysabex.SharePointColumnProtectorPro/VisibleFieldsService.asmx", "http://tempuri.org/", "GetContentTypeHiddenFields",
                "<listID>" + Invoices + "</listID><contenTypeId>" + Invoice + "</contenTypeId>");
            Assert.Contains("<Result xmlns=\"\"><Status>NotInstalled</Status><HiddenFields /></Result>", answer);
        }

        [Fact]
        public void DeniedFields_ForDisplayAndEdit_FollowTheColumnRules()
        {
            ContentTypeManager manager = Manager("dp\\jan.kowalski");
            TurnAllOn(manager);
            manager.Update(IgnoreSCPLevel.None);
            SetColumn(manager, "Amount", "dp\\anna.nowak", "", "dp\\piotr.zielinski");
            SPWeb web = SPContext.Current.Web;
            SPUser piotr = web.SiteUsers["dp\\piotr.zielinski"];
            var forPiotr = new ContentTypeManager(web, Invoices, piotr, Invoice);
            // Amount is denied for display to the denied account, Title is never denied to it, and
            // the account named as editor is not denied editing Amount.
            Assert.Contains("Amount", forPiotr.GetDeniedFields(piotr, SCPPermissionMode.Display, "", false));
            Assert.DoesNotContain("Title", forPiotr.GetDeniedFields(piotr, SCPPermissionMode.Edit, "", false));
            SPUser anna = web.SiteUsers["dp\\anna.nowak"];
            Assert.DoesNotContain("Amount", new ContentTypeManager(web, Invoices, anna, Invoice).GetDeniedFields(anna, SCPPermissionMode.Edit, "", false));
        }

        [Fact]
        public void TimerJobs_CopyTheResources_AndSwitchTheControlTemplates()
        {
            // Copies the served farm file into a separate folder so the jobs write their resource
            // and template files there rather than into the fixture's hive.
            string folder = served.Folder + "-jobs";
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(served.Folder, "farm.xml"), Path.Combine(folder, "farm.xml"));
            string resources = Path.Combine(folder, "site", "App_GlobalResources", "Sysabex.SharePointColumnProtectorPro.resx");
            string templates = Path.Combine(folder, "hive", "Template", "CONTROLTEMPLATES", "Sysabex_SCP_DefaultTemplates.ascx");
            using (Process host = Stands.Start("SharePointHost.exe", "job run SCPConfigurationApply", Path.Combine(folder, "farm.xml"), folder))
            {
                // Reads a single line, and expects exactly that line, as the job's report.
                Assert.Equal("Job SCPConfigurationApply ran.", host.StandardOutput.ReadLine());
            }
            Assert.True(File.Exists(resources));
            Assert.Contains("ID=\"ListFormSCP\"", File.ReadAllText(templates));
            Assert.Contains("ID=\"ViewSelectorSCP\"", File.ReadAllText(templates));
            // Apply and then retract run in one host process. Retracting deletes the copied
            // resource file and switches the templates back to ListForm.
            using (Process host = Stands.Start("SharePointHost.exe", "job run SCPConfigurationApply then job run SCPConfigurationRetract", Path.Combine(folder, "farm.xml"), folder))
            {
                host.StandardOutput.ReadToEnd();
            }
            Assert.False(File.Exists(resources));
            Assert.Contains("ID=\"ListForm\"", File.ReadAllText(templates));
        }

        [Fact]
        public void AlertMail_GoesOutWhole_AndTheCutTakesTheDeniedRows()
        {
            ContentTypeManager manager = Manager("dp\\jan.kowalski");
            SPWeb web = SPContext.Current.Web;
            // The alert is added to the web's markup with the stock GenericList template before
            // TurnAllOn, so the test proves that attaching alerts rewrites existing alerts to
            // GenericListSCP.
            web.Element.Add(new System.Xml.Linq.XElement("Alert", new System.Xml.Linq.XAttribute("Id", Guid.NewGuid()), new System.Xml.Linq.XAttribute("Title", "Invoice changes"),
                new System.Xml.Linq.XAttribute("List", Invoices), new System.Xml.Linq.XAttribute("User", 9), new System.Xml.Linq.XAttribute("Template", "SPAlertTemplateType.GenericList")));
            TurnAllOn(manager);
            Assert.Equal("SPAlertTemplateType.GenericListSCP", web.Alerts[0].AlertTemplateName);
            manager.Update(IgnoreSCPLevel.None);
            SetColumn(manager, "Amount", "dp\\anna.nowak", "", "dp\\piotr.zielinski");
            string mail;
            // SmtpSink on port 25 collects the mail raised by the item update; Single fails unless
            // exactly one message was sent.
            using (var smtp = new SmtpSink(25))
            {
                SPListItem item = web.Lists[Invoices].GetItemById(1);
                item["Amount"] = "99";
                item.Update();
                mail = SmtpSink.Decoded(smtp.Messages.Single());
            }
            // The mail still reaches the account denied Amount and still contains the edited
            // Amount row, so sending does not cut fields; the cut is checked by calling the
            // handler's private methods below.
            Assert.Contains("piotr.zielinski@dp.test", mail);
            Assert.Contains("Amount:</td><td class=\"formbody\"><span class=\"edited\">99</span>", mail);

            SPUser piotr = web.SiteUsers["dp\\piotr.zielinski"];
            var handler = new Sysabex.SharePointColumnProtectorPro.WebControls.AlertHandler();
            var fields = new System.Xml.XmlDocument();
            fields.LoadXml("<Fields><Field Name=\"Title\" /><Field Name=\"Amount\" /></Fields>");
            // The fifth argument starts as null and is passed through to CutFields.
            var arguments = new object[] { new ContentTypeManager(web, Invoices, piotr, Invoice), web.Lists[Invoices], piotr, fields.DocumentElement, null };
            // The private method is reached by reflection. Given Title and Amount, it returns only
            // Amount, the field the denied account may not see.
            var cut = (List<string>)typeof(Sysabex.SharePointColumnProtectorPro.WebControls.AlertHandler).GetMethod("GetFieldsUnderSCPPermissionsToCut", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(handler, arguments);
            Assert.Equal(new[] { "Amount" }, cut);
            string body = "<html><body><table><tr><td class=\"formlabel\">Title:</td><td>INV-001</td></tr><tr><td class=\"formlabel\">Amount:</td><td><span class=\"edited\">99</span></td></tr><tr><td class=\"descriptiontext\">x</td></tr></table></body></html>";
            // Invoke copies out and ref results back into this array. That is why cutArguments[4],
            // null when the call is made, is read afterwards and holds the removed field names.
            var cutArguments = new object[] { body, cut, arguments[4], 0, null };
            // The body has a Title row, an Amount row and a descriptiontext row. The Amount label
            // row must disappear while Title stays.
            string cutBody = (string)typeof(Sysabex.SharePointColumnProtectorPro.WebControls.AlertHandler).GetMethod("CutFields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(handler, cutArguments);
            Assert.Contains("Title:", cutBody);
            Assert.DoesNotContain("Amount:", cutBody);
            Assert.Equal(new[] { "Amount" }, (List<string>)cutArguments[4]);
        }

        [Fact]
        public void SearchAndRssPages_StopAtTheLicenceCheck_AndTheQueryServicesPassThrough()
        {
            HttpStatusCode status;
            // The RSS and search pages also stop at the licence check with a server error.
            Assert.Contains("ClientLicensingException", ServedFarm.Get("http://127.0.0.1:8081/_layouts/RssXsltDP.aspx", out status));
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("ClientLicensingException", ServedFarm.Get("http://127.0.0.1:8081/_layouts/searchresultsDP.aspx?k=INV", out status));
            const string Search = "urn:Microsoft.Search";
            // The query is XML escaped inside the SOAP parameter. The result must hold only
            // INV-002's title, so the query text really filters the items.
            string answer = Soap("Sysabex.SharePointColumnProtectorPro/WSS_QueryService.asmx", Search, "Query",
                "<queryXml>&lt;QueryPacket&gt;&lt;Query&gt;&lt;Context&gt;&lt;QueryText&gt;INV-002&lt;/QueryText&gt;&lt;/Context&gt;&lt;/Query&gt;&lt;/QueryPacket&gt;</queryXml>");
            Assert.Contains("&lt;title&gt;INV-002&lt;/title&gt;", answer);
            Assert.DoesNotContain("INV-001", answer);
            Assert.Contains("<StatusResult />", Soap("Sysabex.SharePointColumnProtectorPro/MOSS_QueryService.asmx", Search, "Status", string.Empty));
        }

        [Fact]
        public void ItemForms_UseTheProtectorsTemplate_WhereWorkBoxLocksAColumn_AndOtherwiseLetEverythingThrough()
        {
            HttpStatusCode status;
            string locked = ServedFarm.Get("http://127.0.0.1:8081/Lists/Invoices/EditForm.aspx?ID=1", out status);
            Assert.Equal(HttpStatusCode.OK, status);
            // On item 1's edit form Title is an input but Amount is shown as plain text, so it
            // cannot be edited. The content type selector is rendered with Invoice selected.
            Assert.Contains("<input name=\"Title\" value=\"INV-001\" />", locked);
            Assert.Contains("Amount</td><td class=\"ms-formbody\">120.5</td>", locked);
            Assert.Contains("<option selected=\"selected\">Invoice</option><option>Credit note</option>", locked);
            string open = ServedFarm.Get("http://127.0.0.1:8081/Lists/Invoices/EditForm.aspx?ID=2", out status);
            // On item 2 Amount stays editable. The display form shows the value, and the new form
            // offers an empty Amount input.
            Assert.Contains("<input name=\"Amount\" value=\"80\" />", open);
            Assert.Contains("Amount</td><td class=\"ms-formbody\">80</td>", ServedFarm.Get("http://127.0.0.1:8081/Lists/Invoices/DispForm.aspx?ID=2", out status));
            Assert.Contains("<input name=\"Amount\" value=\"\" />", ServedFarm.Get("http://127.0.0.1:8081/Lists/Invoices/NewForm.aspx", out status));
        }

        [Fact]
        public void ListView_ShowsEveryColumnWithItsSelector_AndHidesTheAdminMenuWithoutALicence()
        {
            HttpStatusCode status;
            string view = ServedFarm.Get("http://127.0.0.1:8081/Lists/Invoices/AllItems.aspx", out status);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("<th>Amount</th>", view);
            Assert.Contains("<td>120.5</td>", view);
            // The regular expression allows any whitespace inside the form table holding the view
            // selector, which must be followed directly by the list view table.
            Assert.Matches("ms-formtable\">\\s*Invoices\\s*</table><table class=\"ms-listviewtable\">", view);
            Assert.DoesNotContain("admin.aspx", view);
        }
    }
}
