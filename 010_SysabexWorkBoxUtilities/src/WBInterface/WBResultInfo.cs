/*
 * Carries a success flag and a message and converts them to and from an XML element with Result
 * and Message children. ReadXml resets both values before reading, so either child may be missing
 * or empty. WriteXml writes them in the form ReadXml parses, and GetWBSchema hands XmlSerializer a
 * schema declaring both children as strings.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sysabex.WorkBox.Utilities.WBInterface
{

#pragma warning disable CA1812

    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBResultInfo : WBInterfaceBase
    {
        #region Properties

        public bool Result { get { return _result; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _result = value; } }
        public string Message { get { return _message; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _message = value; } }

        #endregion

        #region Variables

        /// <summary>
        /// Read from the Result element; false when that element is missing or empty.
        /// </summary>
        private bool _result;

        private string _message;

        #endregion

        #region Protected Methods

        /// <summary>
        /// ReadXml calls this first, so a missing Message reads as an empty string and a missing
        /// Result as false.
        /// </summary>
        protected override void _initializeDefaults()
        {
            _message = string.Empty;
            _result = false;
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Null because XmlSerializer takes the schema from GetWBSchema.
        /// </summary>
        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            // For an empty element such as <WBResultInfo/> nothing is read and the defaults stand.
            if (!reader.IsEmptyElement)
            {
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
                        // Empty children are skipped, so <Message/> keeps the empty default.
                        if (!reader.IsEmptyElement)
                        {
                            // Lower-casing makes matching ignore case, so RESULT and result both
                            // set the flag.
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (element)
                                    {
                                        case "result":
                                            // Text must be True or False in any case; "1" or "yes"
                                            // throws and surfaces as
                                            // WBXmlDeserializationException.
                                            _result = Convert.ToBoolean(reader.ReadString());
                                            break;
                                        case "message":
                                            _message = reader.ReadString();
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // Returns while the reader is still on this element's end tag.
                                    if (element == endElement)
                                        return;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The current node's outer XML goes into the exception; the reader is closed
                    // so no further reading follows the failure.
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The attribute comes before the children because an XmlWriter cannot add attributes
            // once child content has been written.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            // bool.ToString writes True or False, the text Convert.ToBoolean in ReadXml accepts.
            writer.WriteElementString("Result", _result.ToString());
            writer.WriteElementString("Message", _message);
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBResultInfo"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                // Both children are declared as strings, so the schema does not restrict Result to
                // boolean text.
                WBSchema result = new WBSchema(SchemaName, false);

                result.AddElement("Result", "string");
                result.AddElement("Message", "string");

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
