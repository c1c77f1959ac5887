// Stand-in for SharePoint's workflow host: starting a workflow association on an item runs the
// association's markup (WorkflowAssociation attribute Markup, a file beside the farm file) through
// the workflow stand-in, with the workflow context, activation properties, list and item filled in
// for every activity and condition that has them.
using System;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowManager
    {
        /// <summary>
        /// Runs the association on the item to its end and returns the workflow; the workflow's
        /// Status attribute says Completed, or Terminated with the Error that stopped it.
        /// </summary>
        public SPWorkflow StartWorkflow(SPListItem item, SPWorkflowAssociation association, string eventData)
        {
            Guid instanceId = Guid.NewGuid();
            var element = new XElement("Workflow", new XAttribute("InstanceId", instanceId), new XAttribute("AssociationId", association.Id), new XAttribute("Completed", "false"));
            // Nothing checks whether a workflow of this association is already on the item, so
            // each call adds another Workflow element and runs it again; SharePoint instead
            // refuses to start an association that is already running on the item.
            item.Element.Add(element);
            string markup = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(FarmFile.Path)), FarmFile.Attr(association.Element, "Markup"));
            WorkflowInstance instance;
            using (XmlReader reader = XmlReader.Create(markup))
            {
                instance = new WorkflowRuntime().CreateWorkflow(reader, instanceId);
            }
            var properties = new SPWorkflowActivationProperties
            {
                WebUrl = item.Web.Url,
                ListUrl = item.ParentList.RootFolder.ServerRelativeUrl,
                ItemId = item.ID,
                TemplateName = association.Name,
                WorkflowId = instanceId,
            };
            Supply(instance.Root, new WorkflowContext(item.Web), properties, item);
            FarmFile.Workflows[instanceId] = instance;
            instance.Start();
            element.SetAttributeValue("Completed", instance.Status == WorkflowStatus.Completed ? "true" : "false");
            element.SetAttributeValue("Status", instance.Status);
            element.SetAttributeValue("Error", instance.Error == null ? null : instance.Error.Message);
            return new SPWorkflow(element);
        }

        private static void Supply(Activity activity, WorkflowContext context, SPWorkflowActivationProperties properties, SPListItem item)
        {
            Fill(activity, context, properties, item);
            var branch = activity as System.Workflow.Activities.IfElseBranchActivity;
            if (branch != null && branch.Condition != null)
            {
                Fill(branch.Condition, context, properties, item);
            }
            var composite = activity as CompositeActivity;
            if (composite != null)
            {
                foreach (Activity child in composite.Activities)
                {
                    Supply(child, context, properties, item);
                }
            }
        }

        private static void Fill(DependencyObject target, WorkflowContext context, SPWorkflowActivationProperties properties, SPListItem item)
        {
            foreach (DependencyProperty property in DependencyProperty.FromType(target.GetType()))
            {
                if (target.IsBindingSet(property))
                {
                    continue;
                }
                object value = target.GetValue(property);
                if (property.PropertyType == typeof(WorkflowContext) && value == null)
                {
                    target.SetValue(property, context);
                }
                else if (property.PropertyType == typeof(SPWorkflowActivationProperties) && value == null)
                {
                    target.SetValue(property, properties);
                }
                else if (property.Name == "__List" && value == null)
                {
                    target.SetValue(property, item.ParentList.ID.ToString());
                }
                else if (property.Name == "__ItemId" && (int)value <= 0)
                {
                    target.SetValue(property, item.ID);
                }
                else if (property.Name == "__WorkflowId" && (Guid)value == Guid.Empty)
                {
                    target.SetValue(property, properties.WorkflowId);
                }
            }
        }
    }
}

namespace Microsoft.SharePoint
{
    public partial class SPSite
    {
        public Microsoft.SharePoint.Workflow.SPWorkflowManager WorkflowManager
        {
            get { return new Microsoft.SharePoint.Workflow.SPWorkflowManager(); }
        }
    }
}
