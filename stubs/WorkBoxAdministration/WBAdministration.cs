// Stand-in for WorkBox's administration web service: WorkBox solutions and their workflow
// definitions are WorkBoxSolution elements of the farm file (Id, Name; WorkflowDefinition children
// with Name, List, Type and their markup, inline or in the file named by Markup). It generates a
// solution's template, deploys a template as a new solution, and creates, matches and deploys the
// workflows of a solution.
using System;
using System.IO;
using System.Linq;
using System.Web.Services;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Sysabex.WorkBox.Utilities.WBInterface;

namespace WorkBoxAdministration
{
    [WebService(Namespace = "http://sysabex.com/wbadministrationinterface/")]
    public class WBAdministration : WebService
    {
        private static XElement Solution(Guid id)
        {
            return FarmFile.Root.Elements("WorkBoxSolution").FirstOrDefault(s => FarmFile.Id(s) == id);
        }

        private static XElement Definition(string name)
        {
            return FarmFile.Root.Elements("WorkBoxSolution").SelectMany(s => s.Elements("WorkflowDefinition")).FirstOrDefault(d => FarmFile.Attr(d, "Name") == name);
        }

        private static string Markup(XElement definition)
        {
            string file = FarmFile.Attr(definition, "Markup");
            return file.Length == 0 ? definition.Value : System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FarmFile.Path)), file));
        }

        private static WBResultInfo Outcome(bool result, string message)
        {
            return new WBResultInfo { Result = result, Message = message };
        }

        [WebMethod]
        public string GenerateSolutionTemplate(Guid solutionId, string solutionTemplateId)
        {
            XElement solution = Solution(solutionId) ?? throw new ArgumentException("No solution " + solutionId);
            return new XElement("SolutionTemplate", new XAttribute("Id", solutionTemplateId), new XAttribute("Name", FarmFile.Attr(solution, "Name")),
                solution.Elements("WorkflowDefinition").Select(d => new XElement("Workflow", new XAttribute("Name", FarmFile.Attr(d, "Name"))))).ToString();
        }

        [WebMethod]
        public Guid DeploySolution(string solutionTemplate, string solutionName)
        {
            Guid id = Guid.NewGuid();
            FarmFile.Root.Add(new XElement("WorkBoxSolution", new XAttribute("Id", id), new XAttribute("Name", solutionName)));
            return id;
        }

        [WebMethod]
        public WBResultInfo RemoveSolution(Guid solutionId)
        {
            XElement solution = Solution(solutionId);
            if (solution != null)
            {
                solution.Remove();
            }
            return Outcome(solution != null, solution == null ? "No solution " + solutionId : string.Empty);
        }

        [WebMethod]
        public WBWorkflowDefinitionShortInfoCollection GetWorkflowsForSolution(Guid solutionId)
        {
            var workflows = new WBWorkflowDefinitionShortInfoCollection();
            XElement solution = Solution(solutionId);
            if (solution != null)
            {
                workflows.AddRange(solution.Elements("WorkflowDefinition")
                    .Select(d => new WBWorkflowDefinitionShortInfo { Name = FarmFile.Attr(d, "Name"), ListTitle = FarmFile.Attr(d, "List"), WorkflowType = FarmFile.Attr(d, "Type") }));
            }
            return workflows;
        }

        [WebMethod]
        public WBWorkflowDefinitionInfo GetWorkflowDefinition(string title)
        {
            XElement definition = Definition(title) ?? throw new ArgumentException("No workflow " + title);
            return new WBWorkflowDefinitionInfo { Name = title, Content = Markup(definition) };
        }

        private WBResultInfo Create(string workflowName, string list, string type, Guid solutionId)
        {
            XElement solution = Solution(solutionId);
            if (solution == null)
            {
                return Outcome(false, "No solution " + solutionId);
            }
            solution.Elements("WorkflowDefinition").Where(d => FarmFile.Attr(d, "Name") == workflowName).Remove();
            solution.Add(new XElement("WorkflowDefinition", new XAttribute("Name", workflowName), new XAttribute("List", list ?? string.Empty), new XAttribute("Type", type)));
            return Outcome(true, string.Empty);
        }

        [WebMethod]
        public WBResultInfo CreateListWorkflow(string workflowName, string description, string list, Guid solutionId)
        {
            return Create(workflowName, list, "List", solutionId);
        }

        [WebMethod]
        public WBResultInfo CreateSiteWorkflow(string workflowName, string description, Guid solutionId)
        {
            return Create(workflowName, null, "Site", solutionId);
        }

        [WebMethod]
        public WBResultInfo CreateReusableWorkflow(string workflowName, string description, string contentTypeId, Guid solutionId)
        {
            return Create(workflowName, null, "Reusable", solutionId);
        }

        [WebMethod]
        public WBResultInfo CreateGlobalReusableWorkflow(string workflowName, string description, string contentTypeId, Guid solutionId)
        {
            return Create(workflowName, null, "GlobalReusable", solutionId);
        }

        /// <summary>Gives the created workflow its markup.</summary>
        [WebMethod]
        public WBResultInfo MatchXaml(string workflowName, string xaml)
        {
            XElement definition = Definition(workflowName);
            if (definition == null)
            {
                return Outcome(false, "No workflow " + workflowName);
            }
            definition.SetAttributeValue("Markup", null);
            definition.Value = xaml;
            return Outcome(true, string.Empty);
        }

        [WebMethod]
        public WBResultInfo DeployWorkflow(string workflowName)
        {
            XElement definition = Definition(workflowName);
            if (definition == null || definition.Value.Length == 0)
            {
                return Outcome(false, definition == null ? "No workflow " + workflowName : "Workflow " + workflowName + " has no markup");
            }
            definition.SetAttributeValue("Deployed", "true");
            return Outcome(true, string.Empty);
        }
    }
}
