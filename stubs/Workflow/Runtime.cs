// Stand-in for Windows Workflow Foundation 3's System.Workflow.Runtime: reads a workflow from its
// markup and runs it at once on the calling thread.
//
// The markup: each element is an activity (or other object) named by its type, in the namespace
// "clr-namespace:Namespace;Assembly=Assembly", or this stand-in's own activities in any other
// namespace; x:Name names it; an attribute sets a property, "{ActivityBind Name,Path=Member}" binds
// it; an element "Type.Property" sets a property to the object it holds or adds its objects to a
// list property; other child elements are the activity's child activities.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Workflow.ComponentModel;
using System.Xml;
using System.Xml.Linq;

namespace System.Workflow.Runtime
{
    /// <summary>
    /// Unlike WF3's WorkflowStatus, this enum has no Suspended value.
    /// </summary>
    public enum WorkflowStatus { Created, Running, Completed, Terminated }

    public sealed class WorkflowInstance
    {
        internal WorkflowInstance(Activity root, Guid instanceId)
        {
            Root = root;
            InstanceId = instanceId;
            root.InstanceId = instanceId;
        }

        public Guid InstanceId { get; private set; }

        public Activity Root { get; private set; }

        public WorkflowStatus Status { get; private set; }

        /// <summary>Why the workflow was terminated, if it was.</summary>
        public Exception Error { get; private set; }

        /// <summary>Runs the workflow to its end; an activity's exception terminates it.</summary>
        public void Start()
        {
            // In WF3, Start only schedules the instance on the runtime and returns, and
            // termination is reported through the runtime's WorkflowTerminated event. Here, Status
            // and Error are final when Start returns.
            Status = WorkflowStatus.Running;
            try
            {
                Root.Run();
                Status = WorkflowStatus.Completed;
            }
            catch (Exception ex)
            {
                Error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Status = WorkflowStatus.Terminated;
            }
        }
    }

    public class WorkflowRuntime
    {
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader)
        {
            return CreateWorkflow(workflowDefinitionReader, Guid.NewGuid());
        }

        public WorkflowInstance CreateWorkflow(XmlReader workflowDefinitionReader, Guid instanceId)
        {
            // The markup is not validated here. WF3 rejects an invalid definition with
            // WorkflowValidationFailedException.
            XElement root = XElement.Load(workflowDefinitionReader);
            return new WorkflowInstance((Activity)Build(root), instanceId);
        }

        private static Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                string assembly = parts.Length > 1 ? parts[1].Substring(parts[1].IndexOf('=') + 1) : null;
                string fullName = parts[0] + "." + name.LocalName;
                return Type.GetType(assembly == null ? fullName : fullName + ", " + assembly, true);
            }
            Type own = typeof(WorkflowRuntime).Assembly.GetTypes().FirstOrDefault(t => t.Name == name.LocalName);
            if (own == null)
            {
                throw new InvalidOperationException("Unknown workflow type " + name.LocalName);
            }
            return own;
        }

        private static object Build(XElement element)
        {
            Type type = TypeOf(element.Name);
            object built = Activator.CreateInstance(type);
            var activity = built as Activity;
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == XName.Get("Name", Xaml))
                {
                    activity.Name = attribute.Value;
                    continue;
                }
                Set(built, attribute.Name.LocalName, attribute.Value);
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    SetFromElements(built, child.Name.LocalName.Substring(dot + 1), child.Elements());
                }
                else
                {
                    ((CompositeActivity)activity).Activities.Add((Activity)Build(child));
                }
            }
            return built;
        }

        private static void SetFromElements(object target, string propertyName, System.Collections.Generic.IEnumerable<XElement> elements)
        {
            PropertyInfo property = target.GetType().GetProperty(propertyName);
            var list = property.GetValue(target, null) as IList;
            if (list != null && !property.CanWrite)
            {
                foreach (XElement element in elements)
                {
                    list.Add(Build(element));
                }
                return;
            }
            property.SetValue(target, Build(elements.Single()), null);
        }

        private static void Set(object target, string propertyName, string text)
        {
            Match bind = Regex.Match(text, @"^\{ActivityBind\s+([^,\s}]+)\s*,\s*Path=([^}\s]+)\s*\}$");
            var dependencyObject = target as DependencyObject;
            DependencyProperty dependencyProperty = DependencyProperty.FromName(propertyName, target.GetType());
            if (bind.Success)
            {
                dependencyObject.SetBinding(dependencyProperty, new ActivityBind(bind.Groups[1].Value, bind.Groups[2].Value));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(propertyName);
            Type type = dependencyProperty != null ? dependencyProperty.PropertyType : property.PropertyType;
            object value = Convert(text, type);
            if (dependencyProperty != null)
            {
                dependencyObject.SetValue(dependencyProperty, value);
            }
            else
            {
                property.SetValue(target, value, null);
            }
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type == typeof(Guid))
            {
                return new Guid(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Type))
            {
                return Type.GetType(text, true);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
