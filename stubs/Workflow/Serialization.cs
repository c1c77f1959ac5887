// Stand-in for Windows Workflow Foundation 3's System.Workflow.ComponentModel.Serialization:
// writing an activity as markup, and the code serializer that designers extend.
using System;
using System.CodeDom;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Xml;

namespace System.Workflow.ComponentModel.Serialization
{
    /// <summary>Writes an activity as an element named by its type, its property values as attributes.</summary>
    public class ActivityMarkupSerializer
    {
        public void Serialize(XmlWriter writer, object obj)
        {
            var activity = (Activity)obj;
            writer.WriteStartElement(activity.GetType().Name, "clr-namespace:" + activity.GetType().Namespace + ";Assembly=" + activity.GetType().Assembly.GetName().Name);
            writer.WriteAttributeString("x", "Name", "http://schemas.microsoft.com/winfx/2006/xaml", activity.Name);
            foreach (DependencyProperty property in DependencyProperty.FromType(activity.GetType()))
            {
                object value = activity.GetValue(property);
                if (value is string || (value != null && value.GetType().IsPrimitive) || value is Guid || value is DateTime)
                {
                    writer.WriteAttributeString(property.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
                }
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>The code serializer of a workflow type: its declaration names the type and its base.</summary>
    public class ActivityTypeCodeDomSerializer : TypeCodeDomSerializer
    {
        public override object Deserialize(IDesignerSerializationManager manager, CodeTypeDeclaration declaration)
        {
            Type type = Type.GetType(declaration.BaseTypes[0].BaseType, true);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Name = declaration.Name;
            return activity;
        }

        public override CodeTypeDeclaration Serialize(IDesignerSerializationManager manager, object root, ICollection members)
        {
            var activity = (Activity)root;
            var declaration = new CodeTypeDeclaration(activity.Name);
            declaration.BaseTypes.Add(new CodeTypeReference(activity.GetType().AssemblyQualifiedName));
            return declaration;
        }
    }
}
