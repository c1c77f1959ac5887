/*
 * Drives PnPEngine.exe in its own process to extract templates from a farm file and apply them.
 * The handler types are named through Handlers, and the tests check the template files and the
 * saved farm. Run copies the sample farm into a per-test folder only once, so an extract followed
 * by an apply in the same folder works on the one farm file the engine saves back.
 * WorkflowProvisioningTests instead uses a ServedFarm started once for its class, and after the
 * apply it queries that farm's administration service over SOAP.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Sysabex.Tests
{
    /// <summary>009's handlers, called by the provisioning engine stand-in on the sample farm.</summary>
    public class ProvisioningTests
    {
        /// <summary>
        /// Format string for an assembly-qualified handler type name; {0} takes the class name.
        /// </summary>
        internal const string Handlers = "Sysabex.Packaging.ExtensibilityProviders.CSOM.{0}, Sysabex.Packaging.ExtensibilityProviders.CSOM";

        /// <summary>Runs the engine on a copy of the farm (changed as asked) in a folder of its own; the template folder is in it.</summary>
        internal static string Run(string folder, string arguments, Action<XDocument> change = null, string user = null)
        {
            Directory.CreateDirectory(folder);
            string farm = Path.Combine(folder, "farm.xml");
            // An existing farm.xml is reused as it is, and change is then ignored. A second Run in
            // the same folder therefore sees what the first one saved.
            if (!File.Exists(farm))
            {
                XDocument document = XDocument.Load(Path.Combine(Stands.Root, "stubs", "farm.xml"));
                if (change != null)
                {
                    change(document);
                }
                document.Save(farm);
            }
            // The engine gets --save with the farm path, so its changes land in the file the
            // asserts later load.
            using (Process engine = Stands.Start("PnPEngine.exe", arguments + " --save " + farm, farm, folder, user))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe.
                string output = engine.StandardOutput.ReadToEnd();
                engine.WaitForExit();
                return output;
            }
        }

        internal static string NewFolder()
        {
            // Only a path under the temp folder; Run creates the directory.
            return Path.Combine(Path.GetTempPath(), "pnp-" + Guid.NewGuid().ToString("N"));
        }

        private static XElement Rows(string folder, string list)
        {
            // Single throws unless exactly one ListInstance has that title, so a missing or
            // duplicated list fails the test here.
            return XElement.Load(Path.Combine(folder, "template", "template.xml")).Descendants("ListInstance").Single(l => (string)l.Attribute("Title") == list).Element("DataRows");
        }

        [Fact]
        public void ListItemsExtract_PutsTheNamedListsRowsIntoTheTemplate_AndSkipsAListItLacks()
        {
            string folder = NewFolder();
            // The handler argument is type=configuration, and the configuration here names two
            // lists separated by '; '. Missing is not in the farm, yet the extract is still
            // expected to report success.
            string output = Run(folder, "extract http://127.0.0.1:8081 template \"" + string.Format(Handlers, "ListItemsExtensibilityProvider") + "=Invoices; Missing\"");
            Assert.Contains("Template written", output);
            XElement rows = Rows(folder, "Invoices");
            Assert.Equal(3, rows.Elements("DataRow").Count());
            XElement first = rows.Elements("DataRow").First();
            // Values appear in the template's text forms: 120.5 for a number, False for a boolean,
            // and a UTC ISO date with milliseconds.
            Assert.Equal(new[] { "Title=INV-001", "Status=Open", "Amount=120.5", "Paid=False", "DueDate=2014-05-01T00:00:00.000Z" },
                first.Elements("Property").Select(p => (string)p.Attribute("Key") + "=" + (string)p.Attribute("Value")).ToArray());
            // Archive is not named in the configuration, so its ListInstance is present with an
            // empty DataRows.
            Assert.Empty(Rows(folder, "Archive").Elements());
        }

        [Fact]
        public void ListItemsExtract_WritesLookupsUsersLinksIdsAndChoicesInTheTemplateFormats()
        {
            string folder = NewFolder();
            // Adds a Contacts list to the Portal web. It has one field of each special type and
            // one item holding raw values in their stored forms.
            Run(folder, "extract http://127.0.0.1:8081 template \"" + string.Format(Handlers, "ListItemsExtensibilityProvider") + "=Contacts\"", farm =>
            {
                XElement web = farm.Descendants("Web").First(w => (string)w.Attribute("Title") == "Portal");
                web.Add(new XElement("List", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Title", "Contacts"), new XAttribute("Template", "GenericList"), new XAttribute("Url", "Lists/Contacts"),
                    new XElement("Field", new XAttribute("Name", "Owner"), new XAttribute("Type", "User")),
                    new XElement("Field", new XAttribute("Name", "Invoices"), new XAttribute("Type", "Lookup"), new XAttribute("Mult", "true")),
                    new XElement("Field", new XAttribute("Name", "Link"), new XAttribute("Type", "URL")),
                    new XElement("Field", new XAttribute("Name", "Ref"), new XAttribute("Type", "Guid")),
                    new XElement("Field", new XAttribute("Name", "Tags"), new XAttribute("Type", "MultiChoice")),
                    new XElement("Item", new XAttribute("Id", 1), new XAttribute("Title", "Anna"), new XAttribute("Owner", "7;#Anna Nowak"), new XAttribute("Invoices", "1;#INV-001;#3;#INV-003"),
                        new XAttribute("Link", "http://dp.test/anna, Profile"), new XAttribute("Ref", "2d6a9f1c-7b4e-4e83-a5c0-8f3b1d9e6a72"), new XAttribute("Tags", ";#vip;#north;#"))));
            });
            // ToDictionary throws on a repeated Key, so each field must appear once in the row.
            var values = Rows(folder, "Contacts").Element("DataRow").Elements("Property").ToDictionary(p => (string)p.Attribute("Key"), p => (string)p.Attribute("Value"));
            Assert.Equal("7;#Anna Nowak", values["Owner"]);
            Assert.Equal("1;#INV-001;#3;#INV-003", values["Invoices"]);
            Assert.Equal("http://dp.test/anna,Profile", values["Link"]);
            Assert.Equal("{2d6a9f1c-7b4e-4e83-a5c0-8f3b1d9e6a72}", values["Ref"]);
            Assert.Equal("vip,north", values["Tags"]);
        }

        [Fact]
        public void ListForms_ExtractWithTheSiteUrlToken_AndProvisionOntoAnotherSite()
        {
            string folder = NewFolder();
            // Nothing follows the '=', so the forms handler gets an empty configuration.
            Run(folder, "extract http://127.0.0.1:8081 template \"" + string.Format(Handlers, "ListFormsExtensibilityProvider") + "=\"");
            string template = Path.Combine(folder, "template");
            Assert.True(File.Exists(Path.Combine(template, "Lists", "Workflow History", "DispForm.aspx")));
            string part = Directory.GetFiles(Path.Combine(template, "Lists", "Workflow History"), "*.webpart").First();
            // On extract, the web part's site URL is written as the {siteurl} token.
            Assert.Contains("<property name=\"TitleUrl\">{siteurl}/Lists/Workflow History</property>", File.ReadAllText(part));

            // Applies this folder's template to the finance web; Run reuses the farm.xml the
            // extract saved.
            Assert.Contains("Template applied to http://127.0.0.1:8081/finance", Run(folder, "apply http://127.0.0.1:8081/finance template"));
            XElement history = XElement.Load(Path.Combine(folder, "farm.xml")).Descendants("Web").Single(w => (string)w.Attribute("Name") == "finance").Element("List");
            // Form URLs and the token resolve against the target web, so {siteurl} becomes the
            // finance web's full URL.
            Assert.Equal("/finance/Lists/Workflow History/EditForm.aspx", (string)history.Attribute("DefaultEditFormUrl"));
            XElement form = history.Elements("File").Single(f => (string)f.Attribute("Name") == "DispForm.aspx");
            Assert.Contains("<property name=\"TitleUrl\">http://127.0.0.1:8081/finance/Lists/Workflow History</property>", form.Element("WebPart").ToString(SaveOptions.DisableFormatting));
        }
    }

    /// <summary>009's workflow handler, through the WorkBox administration service of the served farm.</summary>
    public class WorkflowProvisioningTests : IClassFixture<WorkflowProvisioningTests.Host>
    {
        /// <summary>
        /// Fixture shared by this class's tests: a host serving the sample farm, with no commands
        /// run before serve.
        /// </summary>
        public class Host : ServedFarm
        {
            public Host()
                : base(string.Empty)
            {
            }
        }

        private const string Solution = "5a1c7e92-3d48-4b06-9f21-8e6d0c4b7a35";
        private const string User = "dp\\jan.kowalski";

        /// <summary>
        /// The fixture is taken so that xUnit starts the host before the tests run; it is not used
        /// otherwise.
        /// </summary>
        public WorkflowProvisioningTests(Host served)
        {
        }

        [Fact]
        public void Workflows_ExtractFromTheSolution_AndProvisionWithTheTemplatesMarkup()
        {
            string folder = ProvisioningTests.NewFolder();
            string handler = string.Format(ProvisioningTests.Handlers, "SysabexWorkflowExtensibilityProvider");
            // Runs as User, which reaches the engine through SP_USER. The configuration XML names
            // the solution and its template.
            ProvisioningTests.Run(folder, "extract http://127.0.0.1:8081 template \"" + handler + "=<Configuration><SolutionId>" + Solution + "</SolutionId><SolutionTemplateId>T1</SolutionTemplateId></Configuration>\"", null, User);
            string markup = Path.Combine(folder, "template", "Invoice approval", "Invoice approval");
            Assert.Contains("WBStateMachineWorkflowActivityWithData", File.ReadAllText(markup));
            Assert.Contains("<Workflow Name=\"Invoice approval\"", File.ReadAllText(Path.Combine(folder, "template", "template.solution.xml")));
            string configuration = (string)XElement.Load(Path.Combine(folder, "template", "template.xml")).Descendants("Configuration").Single();
            // The extracted configuration refers to the solution id through the
            // {parameter:SolutionId} token. The apply below supplies the value through its
            // SolutionId argument.
            Assert.Contains("SolutionId=\"{parameter:SolutionId}\"", configuration);
            Assert.Contains("<Workflow Name=\"Invoice approval\" ListName=\"Invoices\" WorkflowType=\"List\"", configuration);

            // Marks the extracted markup, so finding the marker in the definition read back shows
            // it came from this template file.
            File.AppendAllText(markup, "<!-- provisioned -->");
            Assert.Contains("Template applied", ProvisioningTests.Run(folder, "apply http://127.0.0.1:8081/finance template SolutionId=" + Solution, null, User));
            string definition = ServedFarm.Soap("http://127.0.0.1:8081/_layouts/15/Sysabex.WorkBox/WBAdministration.asmx", "http://sysabex.com/wbadministrationinterface/",
                "GetWorkflowDefinition", "<title>Invoice approval</title>");
            // The marker comes back escaped because the definition is returned as text inside the
            // SOAP XML response.
            Assert.Contains("&lt;!-- provisioned --&gt;", definition);
        }
    }
}
