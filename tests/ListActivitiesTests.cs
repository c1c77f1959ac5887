/*
 * Runs the list activities inside workflows on the sample site and then inspects the lists. Run
 * takes the workflow variable names, comma-separated, and the XAML of one or more activities. It
 * loads a farm holding that workflow, starts it, requires it to complete and returns the instance.
 * Variable then reads from that instance whatever an activity bound to a variable. List reopens
 * the site for each lookup, so the asserts see what the workflow saved.
 */
using System;
using System.Linq;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Xunit;
using static Sysabex.Tests.WorkflowActivitiesTests;

namespace Sysabex.Tests
{
    public class ListActivitiesTests
    {
        private static SmtpSink Mail;
        /// <summary>
        /// Site addresses of the Invoices list and of the library that List finds under the title
        /// Documents.
        /// </summary>
        private const string Invoices = "http://127.0.0.1:8081/Lists/Invoices";
        private const string Documents = "http://127.0.0.1:8081/Shared Documents";

        private static WorkflowInstance Run(string variables, string activities)
        {
            Mail = SmtpSink.ForWorkBoxLoggers;
            UseFarmWithWorkflow(Markup(variables, activities));
            // Markup, UseFarmWithWorkflow, Start, Variable and Site come from
            // WorkflowActivitiesTests through the static using.
            WorkflowInstance ran = Start("Test");
            // A faulted or still running workflow fails the test here, before any assert on the
            // lists.
            Assert.Equal(WorkflowStatus.Completed, ran.Status);
            return ran;
        }

        private static SPList List(string title)
        {
            return new SPSite(Site).RootWeb.Lists[title];
        }

        [Fact]
        public void AcceptItems_SetsModerationOfTheFilteredFiles()
        {
            // Filters name fields as @Field and quote literals. With AcceptStatus 2, the only Open
            // file, item 1, ends Denied while the others stay Approved.
            var ran = Run("Ids", "<wb:WBAcceptItemsActivity x:Name=\"Accept\" ListURL=\"" + Documents + "\" Filter=\"@Status='Open'\" AcceptStatus=\"2\" OutItemIds=\"{ActivityBind W,Path=Ids}\" />");
            Assert.Equal("1", Variable(ran, "Ids"));
            Assert.Equal(SPModerationStatusType.Denied, List("Documents").GetItemById(1).ModerationInformation.Status);
            Assert.Equal(SPModerationStatusType.Approved, List("Documents").GetItemById(4).ModerationInformation.Status);
            Assert.Equal(SPModerationStatusType.Approved, List("Documents").GetItemById(2).ModerationInformation.Status);
        }
    

        [Fact]
        public void BlockItems_ChecksOutUndoesAndChecksIn()
        {
            // BlockStatus 2 checks out the matching files, so the one Closed file, item 2, is left
            // in a long-term checkout.
            Run("Ids", "<wb:WBBlockItemsActivity x:Name=\"Out\" ListURL=\"" + Documents + "\" Filter=\"@Status='Closed'\" BlockStatus=\"2\" OutItemIds=\"{ActivityBind W,Path=Ids}\" />");
            SPFile offer = List("Documents").GetItemById(2).File;
            Assert.Equal(SPFile.SPCheckOutStatus.LongTerm, offer.CheckOutStatus);

            // BlockStatus 3 checks in and 1 undoes the checkout. Each of these runs checks out
            // again first, and the empty version list after the undo shows that every Run starts
            // from a freshly loaded farm.
            var ran = Run("Ids", "<wb:WBBlockItemsActivity x:Name=\"Out\" ListURL=\"" + Documents + "\" Filter=\"@Status='Closed'\" BlockStatus=\"2\" />"
                + "<wb:WBBlockItemsActivity x:Name=\"In\" ListURL=\"" + Documents + "\" Filter=\"@Status='Closed'\" BlockStatus=\"3\" OutItemIds=\"{ActivityBind W,Path=Ids}\" />");
            offer = List("Documents").GetItemById(2).File;
            Assert.Equal("2", Variable(ran, "Ids"));
            Assert.Equal(SPFile.SPCheckOutStatus.None, offer.CheckOutStatus);
            // The double space is part of the check-in comment the activity writes.
            Assert.Equal("checked in  by system", offer.Versions.Single().CheckInComment);

            Run("Ids", "<wb:WBBlockItemsActivity x:Name=\"Out\" ListURL=\"" + Documents + "\" Filter=\"@Status='Closed'\" BlockStatus=\"2\" />"
                + "<wb:WBBlockItemsActivity x:Name=\"Undo\" ListURL=\"" + Documents + "\" Filter=\"@Status='Closed'\" BlockStatus=\"1\" />");
            Assert.Equal(SPFile.SPCheckOutStatus.None, List("Documents").GetItemById(2).File.CheckOutStatus);
            Assert.Empty(List("Documents").GetItemById(2).File.Versions);
        }

        [Fact]
        public void EditItems_SetsTheFieldOrRenamesTheFile()
        {
            // In the attribute, &amp;and; decodes to &and;, the filter's conjunction, and &gt;
            // decodes to >. Only item 1 is both Open and above 100, so the statuses read Approved,
            // Closed, Open.
            var ran = Run("Ids", "<wb:WBEditItemsActivity x:Name=\"Edit\" ListURL=\"" + Invoices + "\" Filter=\"(@Status='Open') &amp;and; (@Amount&gt;100)\" FieldName=\"Status\" FieldValue=\"Approved\" OutItemIds=\"{ActivityBind W,Path=Ids}\" />");
            Assert.Equal("1", Variable(ran, "Ids"));
            Assert.Equal(new[] { "Approved", "Closed", "Open" }, List("Invoices").Items.Select(i => (string)i["Status"]));

            // Setting FileLeafRef renames the file, and the .txt extension is kept.
            Run("Ids", "<wb:WBEditItemsActivity x:Name=\"Rename\" ListURL=\"" + Documents + "\" Filter=\"@Title='Offer'\" FieldName=\"FileLeafRef\" FieldValue=\"offer-2014\" />");
            Assert.Equal("offer-2014.txt", List("Documents").GetItemById(2).File.Name);
        }

        [Fact]
        public void EditItems_LeavesAReadOnlyFieldAlone()
        {
            var ran = Run("Ids", "<wb:WBEditItemsActivity x:Name=\"Edit\" ListURL=\"" + Invoices + "\" Filter=\"@Title='INV-002'\" FieldName=\"Created\" FieldValue=\"2001-01-01\" OutItemIds=\"{ActivityBind W,Path=Ids}\" />");
            // A read-only field is skipped: no id is reported, and neither Created nor Modified
            // gets a value.
            Assert.Equal("", Variable(ran, "Ids"));
            Assert.Null(List("Invoices").GetItemById(2)["Created"]);
            Assert.Null(List("Invoices").GetItemById(2)["Modified"]);
        }

        [Fact]
        public void DeleteItems_RecyclesItemsAndFiles_AndSelectsNothingOnAnEmptyOrBadFilter()
        {
            var ran = Run("Ids,None,Bad", "<wb:WBDeleteItemsActivity x:Name=\"Delete\" ListURL=\"" + Invoices + "\" Filter=\"@Status='Open'\" OutItemIds=\"{ActivityBind W,Path=Ids}\" />"
                + "<wb:WBDeleteItemsActivity x:Name=\"DeleteDoc\" ListURL=\"" + Documents + "\" Filter=\"@Title='Offer'\" />"
                + "<wb:WBDeleteItemsActivity x:Name=\"Nothing\" ListURL=\"" + Invoices + "\" Filter=\"@Status='Missing'\" OutItemIds=\"{ActivityBind W,Path=None}\" />"
                + "<wb:WBDeleteItemsActivity x:Name=\"Broken\" ListURL=\"" + Invoices + "\" Filter=\"(@Status='Closed' &amp;or;\" OutItemIds=\"{ActivityBind W,Path=Bad}\" />");
            // Several ids are joined with ' {wb*;*} '; the Open invoices come out as 3, then 1.
            Assert.Equal("3 {wb*;*} 1", Variable(ran, "Ids"));
            Assert.Equal(new[] { "INV-002" }, List("Invoices").Items.Select(i => i.Title));
            // Deleting a library item removes its file too.
            Assert.Equal(new[] { "contract.txt", "report.txt" }, List("Documents").Items.Select(i => i.File.Name));
            // A filter matching nothing and a filter with an unclosed bracket both yield an empty
            // string instead of faulting the workflow.
            Assert.Equal("", Variable(ran, "None"));
            Assert.Equal("", Variable(ran, "Bad"));
        }

        [Fact]
        public void CopyItems_CopiesWithinAListOrToAnother_RenamingOnAClash()
        {
            // The two Open invoices go to Archive; From lists their source ids, and field values
            // such as Amount are copied.
            var ran = Run("From,To", "<wb:WBCopyItemsActivity x:Name=\"Copy\" ListURL=\"" + Invoices + "\" Filter=\"@Status='Open'\" DestinationURL=\"http://127.0.0.1:8081/Lists/Archive\" CopyOverride=\"false\" SourceItems=\"{ActivityBind W,Path=From}\" DestinationItems=\"{ActivityBind W,Path=To}\" />");
            Assert.Equal("1 {wb*;*} 3", Variable(ran, "From"));
            Assert.Equal(new[] { "INV-001", "INV-003" }, List("Archive").Items.Select(i => i.Title));
            Assert.Equal(120.5, List("Archive").Items.First()["Amount"]);

            // Copying a file into its own library with CopyOverride false gives the copy a new
            // name: the base name, six underscore-separated numbers and the extension. The content
            // stays unchanged.
            Run("From,To", "<wb:WBCopyItemsActivity x:Name=\"Copy\" ListURL=\"" + Documents + "\" Filter=\"@Title='Offer'\" DestinationURL=\"" + Documents + "\" CopyOverride=\"false\" />");
            string[] names = List("Documents").RootFolder.Files.Select(f => f.Name).ToArray();
            Assert.Equal(3, names.Length);
            Assert.Matches(@"^offer_\d+_\d+_\d+_\d+_\d+_\d+\.txt$", names[2]);
            Assert.Equal("Offer text", System.Text.Encoding.UTF8.GetString(List("Documents").RootFolder.Files[names[2]].OpenBinary()));
        }
    

        [Fact]
        public void AddItem_AddsAnItemAFolderAPageAndADocumentFromItsTemplate()
        {
            // This content type id adds a plain item, which gets the next id, 4, and a generated
            // title with a fixed prefix.
            var ran = Run("Item", "<wb:WBAddItemActivity x:Name=\"Add\" ListURL=\"" + Invoices + "\" ListContentTypeId=\"0x01008A1B2C3D4E5F60718293A4B5C6D7E8F9\" ItemId=\"{ActivityBind W,Path=Item}\" />");
            // Here Variable holds an int rather than a string of ids.
            Assert.Equal(4, Variable(ran, "Item"));
            Assert.StartsWith("nowy_element_", List("Invoices").GetItemById(4).Title);

            // One id yields a folder and the other a page whose file ends in .aspx; each run
            // returns the new item's id.
            ran = Run("Folder,Page", "<wb:WBAddItemActivity x:Name=\"AddFolder\" ListURL=\"" + Documents + "\" ListContentTypeId=\"0x0120\" ItemId=\"{ActivityBind W,Path=Folder}\" />"
                + "<wb:WBAddItemActivity x:Name=\"AddPage\" ListURL=\"" + Documents + "\" ListContentTypeId=\"0x010109005E4D3C2B1A09F8E7D6C5B4A39281706F\" ItemId=\"{ActivityBind W,Path=Page}\" />");
            Assert.StartsWith("nowy_folder_", List("Documents").GetItemById((int)Variable(ran, "Folder")).Folder.Name);
            Assert.EndsWith(".aspx", List("Documents").GetItemById((int)Variable(ran, "Page")).File.Name);

            // A document is made from the template served by the library's Forms folder. This
            // listener answers that one request with known text, so the new file's content can be
            // checked.
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8081/Shared Documents/Forms/");
            listener.Start();
            var serve = System.Threading.Tasks.Task.Run(() =>
            {
                var context = listener.GetContext();
                byte[] template = System.Text.Encoding.UTF8.GetBytes("Template text");
                context.Response.OutputStream.Write(template, 0, template.Length);
                context.Response.Close();
            });
            try
            {
                ran = Run("Document", "<wb:WBAddItemActivity x:Name=\"AddDocument\" ListURL=\"" + Documents + "\" ListContentTypeId=\"0x0101005E4D3C2B1A09F8E7D6C5B4A39281706F\" ItemId=\"{ActivityBind W,Path=Document}\" />");
                SPFile document = List("Documents").GetItemById((int)Variable(ran, "Document")).File;
                Assert.Matches(@"^nowy_plik_\d+\.txt$", document.Name);
                Assert.Equal("Template text", System.Text.Encoding.UTF8.GetString(document.OpenBinary()));
            }
            finally
            {
                // Closing in finally frees the address prefix even when the run or an assert
                // fails.
                listener.Close();
            }
        }
    

        [Fact]
        public void Permissions_AreGrantedOnItemsListsAndWebs()
        {
            // Logins and Roles are split on Splitter. The item activity grants on items 1 and 3
            // and discards their earlier assignments, while the list and web activities keep
            // existing permissions.
            var ran = Run("Ids", "<wb:WBSetListItemPermissionsActivity x:Name=\"Items\" ListUrl=\"" + Invoices + "\" Filter=\"@Status='Open'\" Logins=\"dp\\ewa.lis;Approvers;dp\\nobody\" Roles=\"Read;Contribute\" Splitter=\";\" SaveExistingPermissions=\"False\" SelectedItemIds=\"{ActivityBind W,Path=Ids}\" />"
                + "<wb:WBSetListPermissionsActivity x:Name=\"List\" ListUrl=\"http://127.0.0.1:8081/Lists/Archive\" Logins=\"dp\\tomasz.wrona\" Roles=\"Full Control\" Splitter=\";\" SaveExistingPermissions=\"True\" />"
                + "<wb:WBSetWebPermissionsActivity x:Name=\"Web\" WebUrl=\"http://127.0.0.1:8081/finance\" Logins=\"Approvers\" Roles=\"Read\" Splitter=\";\" SaveExistingPermissions=\"True\" />");
            Assert.Equal("1;3", Variable(ran, "Ids"));
            var web = new SPSite(Site).RootWeb;
            SPUser ewa = web.SiteUsers["dp\\ewa.lis"];
            // Contribute is expected to be recorded as the role Contributor.
            Assert.True(web.Lists["Invoices"].GetItemById(1).Element.Elements("RoleAssignment").Any(a => (string)a.Attribute("Member") == "dp\\ewa.lis" && (string)a.Attribute("Role") == "Contributor"));
            // The earlier Accountants assignment is gone, and item 2, which did not match, has no
            // assignments at all.
            Assert.False(web.Lists["Invoices"].GetItemById(1).Element.Elements("RoleAssignment").Any(a => (string)a.Attribute("Member") == "Accountants"));
            Assert.False(web.Lists["Invoices"].GetItemById(2).Element.Elements("RoleAssignment").Any());
            Assert.True(web.Lists["Archive"].DoesUserHavePermissions(web.SiteUsers["dp\\tomasz.wrona"], SPBasePermissions.ManageLists));
            // A user not named in the grant can still manage Archive, because its existing
            // permissions were kept.
            Assert.True(web.Lists["Archive"].DoesUserHavePermissions(web.SiteUsers["dp\\piotr.zielinski"], SPBasePermissions.ManageLists));
            // The web grant to Approvers is checked through a login that belongs to that group, on
            // the one subweb.
            Assert.True(web.Webs.Single().DoesUserHavePermissions("dp\\anna.nowak", SPBasePermissions.ViewListItems));
        }

        [Fact]
        public void AddUsersToGroups_CreatesMissingGroupsAndUsers()
        {
            // Missing groups and users are created, and a new user's display name is the login
            // without its domain.
            Run("Unused", "<wb:WBAddUsersToGroupsActivity x:Name=\"Groups\" SiteUrl=\"http://127.0.0.1:8081\" Users=\"dp\\jan.kowalski;dp\\newcomer\" Groups=\"Approvers;Reviewers\" Splitter=\";\" />");
            var web = new SPSite(Site).RootWeb;
            // Approvers already had one member; Reviewers is new and holds only the two added
            // users.
            Assert.Equal(new[] { "dp\\anna.nowak", "dp\\jan.kowalski", "dp\\newcomer" }, web.SiteGroups["Approvers"].Users.Select(u => u.LoginName).OrderBy(l => l));
            Assert.Equal(new[] { "dp\\jan.kowalski", "dp\\newcomer" }, web.SiteGroups["Reviewers"].Users.Select(u => u.LoginName).OrderBy(l => l));
            Assert.Equal("newcomer", web.SiteUsers["dp\\newcomer"].Name);
        }
    }
}
