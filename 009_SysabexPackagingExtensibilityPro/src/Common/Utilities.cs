/*
 * Converts handler configurations between objects and XML with XmlSerializer, flattens a workflow
 * configuration's root into a name-to-text dictionary with LINQ to XML, and defines an exception
 * built from a format string. DeserializeProviderConfig only passes its text on to DeserializeXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Sysabex.Packaging.Common
{
    /// <summary>Handler configurations as XML.</summary>
    public static class XmlUtility
    {
        public static string SerializeObject(object value)
        {
            using (var writer = new StringWriter())
            {
                // Serializes by runtime type, so value must not be null, and through a
                // StringWriter the XML declaration names utf-16.
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    public static class DeployerUtility
    {
        /// <summary>A handler's configuration, read back from its XML.</summary>
        public static T DeserializeProviderConfig<T>(string configuration)
        {
            return XmlUtility.DeserializeXml<T>(configuration);
        }
    }

    public class PackagingException : Exception
    {
        /// <summary>
        /// string.Format runs even with no args, so literal braces in format must be doubled.
        /// </summary>
        public PackagingException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }

    /// <summary>The workflow handler's extract parameters: the root's attributes and child elements, by name.</summary>
    public static class SysabexWorkflowConfigurationParser
    {
        public static Dictionary<string, object> Parse(string configuration)
        {
            XElement root = XElement.Parse(configuration);
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XAttribute attribute in root.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                parameters[attribute.Name.LocalName] = attribute.Value;
            }
            foreach (XElement element in root.Elements())
            {
                // Elements are read after attributes and keys ignore case, so <R
                // Mode="a"><mode>b</mode></R> gives Mode as "b"; Value is all descendant text
                // joined together.
                parameters[element.Name.LocalName] = element.Value;
            }
            return parameters;
        }
    }
}
