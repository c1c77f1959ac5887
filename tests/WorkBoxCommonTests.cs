/*
 * Xunit tests for the WorkBox common library against the sample farm. They cover filter
 * expressions turned into CAML or into true/false, lookup paths into farm data and the service,
 * the state XML and field permission readers, mail logging, the five-workflow free limit, small
 * helpers, list configuration, resource localisation, Base64 conversion, URL helpers and share
 * login through net use. Most tests first select a farm with Stands.UseSampleFarm or UseFarm.
 * Several set the current user with Stands.Request, giving a page URL and login, and the
 * permission checks that follow use that user.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;
using Sysabex.WorkBox.Common.WBXPathParser;
using Xunit;
using static Sysabex.Tests.WorkflowActivitiesTests;

namespace Sysabex.Tests
{
    public class WorkBoxCommonTests
    {
        /// <summary>
        /// A new SPSite is opened on every get rather than kept, so each use reads the farm that is
        /// selected at that moment.
        /// </summary>
        private static SPList InvoiceList
        {
            get { return new SPSite(Site).RootWeb.Lists[Invoices]; }
        }

        [Fact]
        public void Filter_BecomesCamlThatSelectsItems_AndEvaluatesToTrueOrFalse()
        {
            Stands.UseSampleFarm();
            // In the filter language, @Name refers to a field, and &and; and &or; join
            // parenthesised comparisons. A text literal becomes a Value of type Text, while 100
            // becomes type int and > becomes Gt. Among the sample invoices, only INV-001 is Open
            // with an amount above 100.
            string caml = DecodingFunction.ParserXPathToSPQery("", "(@Status='Open') &and; (@Amount>100)", false);
            Assert.Equal("<Where><And><Eq><FieldRef Name='Status'/><Value Type='Text'>Open</Value></Eq><Gt><FieldRef Name='Amount'/><Value Type='int'>100</Value></Gt></And></Where>", caml);
            Assert.Equal(new[] { "INV-001" }, InvoiceList.GetItems(new SPQuery { Query = caml }).Select(i => i.Title));
            caml = DecodingFunction.ParserXPathToSPQery("", "(@Status='Closed') &or; (@Title='INV-003')", false);
            Assert.Equal(new[] { "INV-002", "INV-003" }, InvoiceList.GetItems(new SPQuery { Query = caml }).Select(i => i.Title));
            // Going by the asserted result, the {wb*;*} form lets one comparison match either of
            // two Title values, INV-002 or INV-003.
            caml = DecodingFunction.ParserXPathToSPQery("", "@Title='INV-002' {wb*;*} 'INV-003'", false);
            Assert.Equal(new[] { "INV-002", "INV-003" }, InvoiceList.GetItems(new SPQuery { Query = caml }).Select(i => i.Title));
            // Entities in literals are decoded before they reach CAML: &amp; gives "&", and
            // &amp;apostroff; gives an apostrophe, the inverse of WBEncoding below.
            Assert.Equal("R&D", XElement.Parse(DecodingFunction.ParserXPathToSPQery("", "@Title='R&amp;D'", false)).Descendants("Value").Single().Value);
            Assert.Equal("R'D", XElement.Parse(DecodingFunction.ParserXPathToSPQery("", "contains(@Title,'R&amp;apostroff;D')", false)).Descendants("Value").Single().Value);

            int errors;
            Assert.True(DecodingFunction.ParseXPathExpressionToLogicValue("('a'='a') &and; (2>1)", out errors, false));
            Assert.False(DecodingFunction.ParseXPathExpressionToLogicValue("('a'='b') &or; (2>3)", out errors, false));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void LogicValue_FollowsGroupsAndCountsErrors()
        {
            int errors;
            // Traced by groups: (true and false) gives false, then "or (5>4)" gives true. In the
            // next line, (true or false) gives true, then "and (5<4)" gives false.
            Assert.True(DecodingFunction.ParseXPathExpressionToLogicValue("((1=1) &and; (2=3)) &or; (5>4)", out errors, false));
            Assert.False(DecodingFunction.ParseXPathExpressionToLogicValue("((1=1) &or; (2=3)) &and; (5<4)", out errors, false));
            Assert.True(DecodingFunction.ParseXPathExpressionToLogicValue("(('x'!='y'))", out errors, false));
            Assert.Equal(0, errors);

            // Each faulty comparison adds one to errors and counts as false: here a missing right
            // side and a text compared with a number make 2, and a string with no comparison at
            // all makes 1.
            Assert.False(DecodingFunction.ParseXPathExpressionToLogicValue("(1=) &or; ('a'=2)", out errors, false));
            Assert.Equal(2, errors);
            Assert.False(DecodingFunction.ParseXPathExpressionToLogicValue("no comparison", out errors, false));
            Assert.Equal(1, errors);
        }

        [Fact]
        public void LogicValue_ComputesFunctionsAsOperands()
        {
            int errors;
            // Functions are evaluated before comparing: round(2.6) is 3, and round(floor(2.7)) is
            // 2. Nested concat calls build "abcd".
            Assert.True(DecodingFunction.ParseXPathExpressionToLogicValue("(round(2.6)=3) &and; (concat('a','b')='ab')", out errors, false));
            Assert.True(DecodingFunction.ParseXPathExpressionToLogicValue("(round(floor(2.7))=2) &and; (concat(concat('a','b'),concat('c','d'))='abcd')", out errors, false));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void Lookup_FindsListItemByQuotedFilter()
        {
            Stands.UseSampleFarm();
            // A path walks from the site to the web, the list and an item chosen by the quoted
            // filter in brackets. Adding a field name reads that field, so Amount gives 80.0,
            // while the bare item path yields 2.
            string item = "SharePoint/SiteCollection/" + Site + "/WebCollection/" + Web + "/ListCollection/" + Invoices + "/ListItem[\"@Title='INV-002'\"]";
            Assert.Equal(80.0, WBLookup.GetLookupValue(item + "/Amount", Site, Web, Invoices, 1));
            Assert.Equal(2, WBLookup.GetLookupValue(item, Site, Web, Invoices, 1));
        }

        [Fact]
        public void Lookup_ReadsFarmValuesAndListsTreeNodes()
        {
            Stands.UseSampleFarm();
            // With 1 as the last argument, CurrentItem/Amount reads 120.5, which differs from
            // INV-002's 80.0.
            Assert.Equal(120.5, WBLookup.GetLookupValue("CurrentItem/Amount", Site, Web, Invoices, 1));
            string web = "SharePoint/SiteCollection/" + Site + "/WebCollection/" + Web;
            Assert.Equal("Portal", WBLookup.GetLookupValue(web + "/WebParameterCollection/Title", Site, Web, Invoices, 1));
            Assert.Equal("/Lists/Invoices/AllItems.aspx", WBLookup.GetLookupValue(web + "/ListCollection/" + Invoices + "/ListParameterCollection/DefaultViewUrl", Site, Web, Invoices, 1));

            // The children of ListCollection depend on the current user: anna.nowak is shown no
            // lists, while piotr.zielinski is shown Invoices.
            Stands.Request("http://127.0.0.1:8081/Lists/Invoices/AllItems.aspx", "dp\\anna.nowak");
            var lists = XElement.Parse(WBLookup.GetNodeChildrenXml(web + "/ListCollection", Site, Web, Invoices));
            Assert.Empty(lists.Elements("TreeNode"));
            Stands.Request("http://127.0.0.1:8081/Lists/Invoices/AllItems.aspx", "dp\\piotr.zielinski");
            lists = XElement.Parse(WBLookup.GetNodeChildrenXml(web + "/ListCollection", Site, Web, Invoices));
            Assert.Contains("Invoices", lists.Elements("TreeNode").Select(n => (string)n.Attribute("Title")));
            var root = XElement.Parse(WBLookup.GetNodeChildrenXml("", Site, Web, Invoices));
            // The empty path gives the tree's root, with exactly these two nodes in this order.
            Assert.Equal(new[] { "SharePoint", "Box functions" }, root.Elements("TreeNode").Select(n => (string)n.Attribute("Title")));

            Stands.UseSampleFarm();
            using (var service = Stands.Start("BoxFunctions.exe", string.Empty, null, Path.GetTempPath()))
            {
                try
                {
                    // Reading the first output line waits until the service has started, before
                    // the BoxFunctions lookup queries it.
                    service.StandardOutput.ReadLine();
                    // The bracketed filter passes named arguments a and b, and the sum 2 + 3.5
                    // comes back as the string "5.5".
                    Assert.Equal("5.5", WBLookup.GetLookupValue("BoxFunctions/Sum[\"@a='2',@b='3.5'\"]", Site, Web, Invoices, 1));
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void StateXml_GivesStateActionUserAndFieldPermissions()
        {
            Stands.UseSampleFarm();
            Stands.Request("http://127.0.0.1:8081/Lists/Invoices/DispForm.aspx?ID=1", "dp\\anna.nowak");
            // The state XML is read from item 1 through the first entry of WBXmlManagerList, and
            // the parser then takes state, chosen action, action parameter, user id and
            // permissions from it.
            var managers = new WBXmlManagerList(InvoiceList.GetItemById(1));
            string state = managers[0].xmlToParse;
            var parser = new WorkBoxXMLParser();
            Assert.Equal("Approval", parser.GetState(state));
            Assert.Equal("Accept", parser.GetChoosenActionName(state));
            Assert.Equal("Looks fine", parser.GetChoosenActionParamValue(state, "Comment"));
            Assert.Equal(7, parser.getUserId(state));
            Assert.True(parser.IsAllowed(state, "Accept"));
            Assert.False(parser.IsAllowed(state, "Reject"));
            // Allow entries are split on ';'. Here anna.nowak is refused, because neither the
            // group "Approvers Board" nor the login dp\anna.nowakowska matches her, so a login
            // that merely starts the same way does not count. After " Approvers" is added she is
            // allowed, despite the leading space.
            string sign = "<State><Actions><Action Name='Sign'><Allow>Approvers Board;dp\\anna.nowakowska</Allow><Disallow></Disallow></Action></Actions></State>";
            Assert.False(parser.IsAllowed(sign, "Sign"));
            Assert.True(parser.IsAllowed(sign.Replace("Board;", "Board; Approvers;"), "Sign"));

            var provider = new WBSCPProvider();
            Assert.True(provider.LoadPermissions(InvoiceList.GetItemById(1)));
            Assert.False(provider.IsListFieldEditAllowed("Amount"));
            Assert.False(provider.IsListFieldDisplayAllowed("Status"));
            Assert.True(provider.IsListFieldDisplayAllowed("Amount"));
            Assert.True(provider.IsListFieldEditAllowed("Title"));
            // Item 2 yields false from LoadPermissions, unlike item 1.
            Assert.False(new WBSCPProvider().LoadPermissions(InvoiceList.GetItemById(2)));

            Stands.Request("http://127.0.0.1:8081/Lists/Invoices/DispForm.aspx?ID=1", "dp\\piotr.zielinski");
            // The same provider, loaded while anna.nowak was current, now allows editing Amount
            // for piotr.zielinski, so the user is taken when a field is checked, not when
            // permissions are loaded.
            Assert.True(provider.IsListFieldEditAllowed("Amount"));
        }

        [WBMailLogger("admin@dp.test", WBLogSource.Activity)]
        [WBSharePointLogger(WBLogSource.Activity, WBLogLevel.Information, "test")]
        private class LoggedStep : System.Workflow.ComponentModel.DependencyObject
        {
            public static System.Workflow.ComponentModel.DependencyProperty ContextProperty =
                System.Workflow.ComponentModel.DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(LoggedStep));
        }

        [Fact]
        public void Logging_MailsCaughtErrorsThroughTheApplicationsMailServer()
        {
            Stands.UseSampleFarm();
            SmtpSink smtp = SmtpSink.ForWorkBoxLoggers;
            {
                var step = new LoggedStep();
                step.SetValue(LoggedStep.ContextProperty, new WorkflowContext(new SPSite(Site).RootWeb));
                WBLogger.TraceInfo(step, "traced {0}", 1);
                // TryCatchMailException returns false when the action throws and true when it ends
                // normally.
                Assert.False(WBLogger.TryCatchMailException(step, () => { throw new InvalidOperationException("broken step"); }));
                Assert.True(WBLogger.TryCatchMailException(step, () => { }));
                // Single proves that exactly one mail was sent, for the thrown exception; neither
                // TraceInfo nor the successful call sends one. The message is decoded before the
                // text checks.
                string mail = SmtpSink.Decoded(smtp.Messages.Single());
                Assert.Contains("To: admin@dp.test", mail);
                Assert.Contains("From: workbox@dp.test", mail);
                Assert.Contains("System.InvalidOperationException: broken step", mail);
            }
        }

        [Fact]
        public void FreeList_TakesFiveWorkflowsAndRefusesASixth()
        {
            // Each Guid is built from i padded to eight digits, for example 1 gives
            // 00000001-0000-4000-8000-000000000000.
            var bases = Enumerable.Range(1, 6).Select(i => new Guid(i.ToString("00000000") + "-0000-4000-8000-000000000000")).ToArray();
            Stands.UseFarm(FarmWithAssociations(bases));
            // No licence is present, so CheckLicense is false, and a workflow not yet added is not
            // runnable.
            Assert.False(WBLicense.CheckLicense());
            Assert.False(WBLicense.IsWorkflowRunnable(Site, Web, Invoices, bases[0]));
            for (int i = 0; i < 5; i++)
            {
                Assert.True(WBLicense.AddWorkflow(Site, Web, Invoices, bases[i]));
            }
            // Adding an already counted workflow again succeeds without taking a slot, but a sixth
            // distinct one is refused and stays not runnable. Update then reports 5.
            Assert.True(WBLicense.AddWorkflow(Site, Web, Invoices, bases[2]));
            Assert.False(WBLicense.AddWorkflow(Site, Web, Invoices, bases[5]));
            Assert.True(WBLicense.IsWorkflowRunnable(Site, Web, Invoices, bases[4]));
            Assert.False(WBLicense.IsWorkflowRunnable(Site, Web, Invoices, bases[5]));
            Assert.Equal(5, WBLicense.Update());
        }

        /// <summary>
        /// A copy of stubs/farm.xml is given one WorkflowAssociation on the Invoices list per base
        /// id, each with a fresh Id, and saved to a unique temporary file. That file's path is
        /// returned for UseFarm.
        /// </summary>
        private static string FarmWithAssociations(Guid[] bases)
        {
            var farm = XDocument.Load(Path.Combine(Stands.Root, "stubs", "farm.xml"));
            XElement list = farm.Descendants("List").First(l => (string)l.Attribute("Title") == "Invoices");
            foreach (Guid id in bases)
            {
                list.Add(new XElement("WorkflowAssociation", new XAttribute("Id", Guid.NewGuid()), new XAttribute("BaseId", id), new XAttribute("Name", "wf")));
            }
            string path = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid().ToString("N") + ".xml");
            farm.Save(path);
            return path;
        }

        [Fact]
        public void Helpers_ConvertEncodeMatchAndTrim()
        {
            Assert.Equal(WBVariableType.Int, WBVariableTypeHelper.ParseFromXaml("Int"));
            Assert.Equal(42, WBVariableTypeHelper.ConvertType(WBVariableType.Int, "42"));
            Assert.Equal(true, WBVariableTypeHelper.ConvertType(WBVariableType.Bool, "True"));
            Assert.Equal(new DateTime(2014, 3, 5, 9, 7, 0), WBVariableTypeHelper.ConvertType(WBVariableType.DateTime, "2014-03-05 09:07:00"));
            // Each of ' / , = becomes its own &amp;…; token, while < and > are HTML-escaped to
            // &lt; and &gt;.
            Assert.Equal("a&amp;apostroff;b&amp;slasz;c&amp;przecinek;d&amp;rownosc;e &lt;x&gt;", WBEncoding.EncodeHtmlAndWB("a'b/c,d=e <x>"));
            // ? matches exactly one character, so "inv-??" fits "inv-01" but not "inv-001". The
            // input is lowercased before matching.
            Assert.True(new Wildcard("inv-??.*").IsMatch("INV-01.pdf".ToLower()));
            Assert.False(new Wildcard("inv-??.*").IsMatch("inv-001.pdf"));
            // TrimEnd removes every trailing "/", not just one.
            Assert.Equal("files/share", new StringHelper("files/share///").TrimEnd("/"));
        }

        [Fact]
        public void Readers_ListConfigurationActivitiesXmlBase64AndUrls()
        {
            Stands.UseSampleFarm();
            Stands.Request("http://127.0.0.1:8081/Lists/Invoices/AllItems.aspx", "dp\\jan.kowalski");
            var configuration = new WBListConfiguration();
            configuration.LoadConfiguration(Invoices);
            Assert.False(configuration.WorkBoxForms.Enabled);
            configuration.WorkBoxForms.Enabled = true;
            // The form entry is keyed by the content type id "0x0100A1", which the reloaded
            // configuration uses to find its EditFormUrl.
            configuration.WorkBoxForms.AddWorkBoxForm("0x0100A1", "/forms/disp.aspx", "/forms/edit.aspx", true, false);
            configuration.AdministrationPermissions.Allow.Add("Accountants");
            configuration.SaveConfiguration();
            var reloaded = new WBListConfiguration();
            reloaded.LoadConfiguration(Invoices);
            Assert.True(reloaded.WorkBoxForms.Enabled);
            Assert.Equal("/forms/edit.aspx", reloaded.WorkBoxForms["0x0100A1"].EditFormUrl);
            // Enabling forms, the form entry and the Accountants allow entry all survive a save
            // and reload, yet jan.kowalski, the current user, is not allowed.
            Assert.False(reloaded.AdministrationPermissions.IsLogedUserAllowed());

            string folder = Path.Combine(Path.GetTempPath(), "res-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var writer = new System.Resources.ResourceWriter(Path.Combine(folder, "Activities.resources")))
            {
                writer.AddResource("Name", "Send \"mail\"");
            }
            // A known key is replaced by its resource value, with double quotes turned into single
            // quotes so the attribute stays valid. An unknown key gives "Error".
            Assert.Equal("<Activity Title=\"Send 'mail'\" Other=\"Error\" />", WBActivitiesXMLParser.LocalizeXml("<Activity Title=\"$Resources:Activities,Name;\" Other=\"$Resources:Activities,Nope;\" />", folder, System.Globalization.CultureInfo.InvariantCulture));

            string input = Path.Combine(folder, "in.bin"), encoded = Path.Combine(folder, "in.b64"), decoded = Path.Combine(folder, "out.bin");
            // 3000 bytes is a multiple of 3, so the Base64 has no padding. (byte)(i * 7) wraps
            // around at 256 to vary the bytes.
            File.WriteAllBytes(input, Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray());
            var progress = new System.Collections.Generic.List<int>();
            new Base64Converter(input, encoded, true, progress.Add).Process();
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(input)), File.ReadAllText(encoded));
            new Base64Converter(encoded, decoded, false, progress.Add).Process();
            Assert.Equal(File.ReadAllBytes(input), File.ReadAllBytes(decoded));

            var site = new SPSite(Site);
            // The host and port come from the page URL, while its /sites/x path is dropped and the
            // doubled leading slash is collapsed.
            Assert.Equal("http://127.0.0.1:8081/Lists/Invoices", WBUrlHelper.GetFullUrl(site, "http://127.0.0.1:8081/sites/x/default.aspx", "//Lists/Invoices"));
            Assert.Equal("http://localhost:8081/_vti_bin/webpartpages.asmx", WBUrlHelper.GetWebServiceSiteUrl(site.RootWeb, "http://127.0.0.1:8081/"));
        }

        [Fact]
        public void ShareLogin_ConnectsWithNetUseAndDisconnects()
        {
            // NET_USE_FILE names the file in which the net command in stubs/path records open
            // connections. That folder is put first on PATH so the command is found.
            string connections = Path.Combine(Path.GetTempPath(), "net-use-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("NET_USE_FILE", connections);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stands.Root, "stubs", "path") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            using (new ShareNetUseResourceAuthenticationProvider(@"\\files\invoices\inv-001.pdf", @"dp\jan", "secret"))
            {
                // Only the share folder \files\invoices is connected, not the file itself, and
                // Dispose at the end of the using block removes the connection.
                Assert.EndsWith(@"\files\invoices", File.ReadAllLines(connections).Single());
            }
            Assert.Empty(File.ReadAllLines(connections));
            // Creating and disposing a provider with empty user and password must not throw.
            var provider = new ShareNetUseResourceAuthenticationProvider(@"\\files\other\a.txt", "", "");
            provider.Dispose();
        }
    }
}
