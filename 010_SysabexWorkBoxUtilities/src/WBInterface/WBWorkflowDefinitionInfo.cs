/*
 * Carries one workflow definition, a name plus its markup held as text, to and from XML for
 * XmlSerializer. WriteXml emits a Version attribute and Name and Content child elements. ReadXml
 * resets both fields, then walks the children, matching names case-insensitively, until it reaches
 * the wrapper's end tag. GetWBSchema gives XmlSerializer the type that Schema builds, which is why
 * GetSchema returns null.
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
    /// A workflow definition with its markup (XAML) as Content. The schema comes from GetWBSchema.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBWorkflowDefinitionInfo : WBInterfaceBase
    {
        #region Properties

        public string Name { get { return _name; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _name = value; } }
        public string Content { get { return _content; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _content = value; } }

        #endregion

        #region Variables

        private string _name;
        private string _content;

        #endregion

        #region Protected Methods

        /// <summary>
        /// ReadXml calls this first, so a reused instance drops its old values. A child that is
        /// missing or empty leaves an empty string, never null.
        /// </summary>
        protected override void _initializeDefaults()
        {
            _name = string.Empty;
            _content = string.Empty;
        }
        #endregion

        #region IXmlSerializable Members

        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            if (!reader.IsEmptyElement)
            {
                // This is the wrapper's name in lower case. Reaching an end tag of the same name,
                // in any case, ends the read.
                string endElement = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        try { Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    while (reader.Read())
                    {
                        // Empty children such as <Name/> are skipped, so their field keeps the
                        // empty default.
                        if (!reader.IsEmptyElement)
                        {
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (element)
                                    {
                                        case "name":
                                            // ReadString takes the element's text and leaves the
                                            // reader on its end tag. For <Name>Approval</Name> the
                                            // field becomes Approval, and the loop then steps past
                                            // </Name>.
                                            _name = reader.ReadString();
                                            break;
                                        case "content":
                                            // WriteElementString escapes the markup, so it comes
                                            // back whole here as text. Raw child elements inside
                                            // Content would stop ReadString at the first one.
                                            _content = reader.ReadString();
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    if (element == endElement)
                                        return;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The rest of the current node is kept as raw XML for the exception, and the
                    // reader is closed, so the caller cannot go on reading after a failure.
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The attribute has to come before the child elements, because XmlWriter takes
            // attributes only while a start tag is still open.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("Content", _content);
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBWorkflowDefinitionInfo"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema result = new WBSchema(SchemaName, false);

                result.AddElement("Name", "string");
                result.AddElement("Content", "string");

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
