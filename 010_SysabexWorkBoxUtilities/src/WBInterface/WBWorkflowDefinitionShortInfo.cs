/*
 * Serializes the short form of a workflow definition, its name, the title of its list and its
 * kind, as three child elements under a Version attribute, and reads the same shape back. ReadXml
 * first resets every field to empty, then matches child names case-insensitively until it reaches
 * the end tag of the element it started on. GetWBSchema supplies XmlSerializer with the matching
 * schema type, so GetSchema returns null. WBWorkflowDefinitionShortInfoCollection reads and writes
 * its items through this class.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
#pragma warning disable CA1812

    /// <summary>
    /// A workflow definition of a solution: its name, the title of its list and its kind (List, Site or Reusable). The schema comes from GetWBSchema.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBWorkflowDefinitionShortInfo : WBInterfaceBase
    {
        #region Properties

        public string Name { get { return _name; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _name = value; } }
        public string ListTitle { get { return _listTitle; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _listTitle = value; } }
        public string WorkflowType { get { return _workflowType; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _workflowType = value; } }

        #endregion

        #region Variables

        private string _name;
        private string _listTitle;
        private string _workflowType;

        #endregion

        #region Protected Methods

        /// <summary>
        /// ReadXml calls this at its start, so fields absent from the XML come out as empty
        /// strings.
        /// </summary>
        protected override void _initializeDefaults()
        {
            _name = string.Empty;
            _listTitle = string.Empty;
            _workflowType = string.Empty;
        }
        #endregion

        #region IXmlSerializable Members

        public override XmlSchema GetSchema()
        {
            // Null is what IXmlSerializable expects when the type carries XmlSchemaProvider;
            // GetWBSchema serves the schema instead.
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            // A self-closing element has nothing to read, so the fields stay at their empty
            // defaults and the method returns at once.
            if (!reader.IsEmptyElement)
            {
                string endElement = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        // A missing attribute gives null. Any failure in setting Version is
                        // swallowed, so it cannot stop the read.
                        try { Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    while (reader.Read())
                    {
                        if (!reader.IsEmptyElement)
                        {
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    // Names are compared after ToLowerInvariant, so <ListTitle>,
                                    // <listtitle> and <LISTTITLE> all fill _listTitle. Unknown
                                    // children are passed over.
                                    switch (element)
                                    {
                                        case "name":
                                            _name = reader.ReadString();
                                            break;
                                        case "listtitle":
                                            _listTitle = reader.ReadString();
                                            break;
                                        case "workflowtype":
                                            _workflowType = reader.ReadString();
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // The read stops on the wrapper's own end tag and leaves the
                                    // reader there for XmlSerializer. End tags of the children,
                                    // such as </ListTitle>, do not match, and the loop goes on.
                                    if (element == endElement)
                                        return;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    // The original exception and the raw XML read off the failing node travel
                    // together in WBXmlDeserializationException.
                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Version", "2.3.0.1190");
            writer.WriteElementString("Name", _name);
            // These element names are the ones ReadXml lowers and matches, so renaming one means
            // changing ReadXml and Schema as well.
            writer.WriteElementString("ListTitle", _listTitle);
            writer.WriteElementString("WorkflowType", _workflowType);
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBWorkflowDefinitionShortInfo"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema result = new WBSchema(SchemaName, false);

                result.AddElement("Name", "string");
                result.AddElement("ListTitle", "string");
                result.AddElement("WorkflowType", "string");

                return result;
            }
        }

        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schema = Schema;

            schemaSet.Add(schema.Schema);

            return schema.Type;
        }
        #endregion
    }

#pragma warning restore CA1812

}
