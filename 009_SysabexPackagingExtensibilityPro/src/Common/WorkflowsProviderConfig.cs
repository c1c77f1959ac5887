using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sysabex.Packaging.Common.Classes
{
    /// <summary>
    /// The WorkBox solution of a template: its file (Src), and either its name, to deploy it, or the id
    /// of an existing solution. The id is written as text (a "{parameter:SolutionId}" token until the
    /// engine resolves it) and read as a Guid.
    /// </summary>
    public class PackageSolutionTemplateConfig
    {
        [XmlAttribute]
        public string Src { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string SolutionId { get; set; }

        [XmlIgnore]
        public Guid SolutionGuid
        {
            get
            {
                Guid id;
                return Guid.TryParse(SolutionId, out id) ? id : Guid.Empty;
            }
        }

        [XmlAttribute]
        public bool IsLicensable { get; set; }
    }

    /// <summary>A workflow of the template: its name, list, kind and markup file.</summary>
    public class WorkflowConfig
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ListName { get; set; }

        [XmlAttribute]
        public string WorkflowType { get; set; }

        [XmlAttribute]
        public string Src { get; set; }
    }

    /// <summary>The workflow handler's configuration: the solution and its workflows.</summary>
    public class SysabexWorkflowsProviderConfig
    {
        public SysabexWorkflowsProviderConfig()
        {
            Workflows = new List<WorkflowConfig>();
        }

        public PackageSolutionTemplateConfig PackageSolutionTemplate { get; set; }

        [XmlArrayItem("Workflow")]
        public List<WorkflowConfig> Workflows { get; set; }

        public void AddWorkflow(string name, string listTitle, string workflowType, string src)
        {
            Workflows.Add(new WorkflowConfig { Name = name, ListName = listTitle, WorkflowType = workflowType, Src = src });
        }
    }
}
