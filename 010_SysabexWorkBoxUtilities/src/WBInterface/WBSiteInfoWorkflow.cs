/*
 * Carries a workflow record of two Guids, a name and description, an association flag, a launch
 * form type with two URLs and a parameter collection, with no start options, and converts it to
 * and from XML through IXmlSerializable. ReadXml resets all fields, then matches child elements by
 * lower-cased name, parsing Guids, a boolean and an enum, and passes the Parameters content to an
 * XmlSerializer. WriteXml writes the same elements, and Schema with GetWBSchema gives
 * XmlSerializer the matching layout.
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
    public sealed class WBSiteInfoWorkflow : WBInterfaceBase
    {
        /// <summary>
        /// The collection exists from construction on because WriteXml calls _parameters.GetType(),
        /// which would throw on a null field.
        /// </summary>
        public WBSiteInfoWorkflow()
        {
            _parameters = new WBWorkflowParameterCollection();
        }

        #region Properties

        /// <summary>
        /// Internal setters leave these values read-only to code outside this assembly.
        /// </summary>
        public Guid BaseID { get { return _baseID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _baseID = value; } }
        public Guid AssociationID { get { return _associationID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _associationID = value; } }
        public string Name { get { return _name; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _name = value; } }
        public string Description { get { return _description; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _description = value; } }
        public bool Associated { get { return _associated; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _associated = value; } }

        public WBLaunchFormType FormType { get { return _formType; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _formType = value; } }
        public string FormURL { get { return _formURL; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _formURL = value; } }
        public string RedirectURL { get { return _redirectURL; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _redirectURL = value; } }

        public WBWorkflowParameterCollection Parameters { get { return _parameters; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _parameters = value; } }

        #endregion

        #region Variables

        private Guid    _baseID;
        private Guid    _associationID;
        private string  _name;
        private string  _description;
        private bool    _associated;

        private WBLaunchFormType _formType;
        private string _formURL;
        private string _redirectURL;

        private WBWorkflowParameterCollection _parameters;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called at the start of ReadXml, so anything absent from the input ends up as Guid.Empty,
        /// an empty string, false, None or an empty parameter collection.
        /// </summary>
        protected override void _initializeDefaults()
        {
            _associated             = false;
            _baseID                 = Guid.Empty;
            _associationID          = Guid.Empty;
            _description            = string.Empty;
            _name                   = string.Empty;
            _parameters             = new WBWorkflowParameterCollection();
            _formType               = WBLaunchFormType.None;
            _formURL                = string.Empty;
            _redirectURL            = string.Empty;
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null since the schema is provided by GetWBSchema through XmlSchemaProvider.
        /// </summary>
        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            // An empty outer element has no children to read, so the defaults set above remain.
            if (!reader.IsEmptyElement)
            {
                // Stored lower-cased so the end-tag test further down matches regardless of case.
                string endElement = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        // Exceptions from reading Version are swallowed, so a bad attribute does
                        // not stop the read.
                        try { Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    while (reader.Read())
                    {
                        // Empty children such as <FormURL/> are skipped, so their fields keep the
                        // defaults; end tags and text nodes still pass.
                        if (!reader.IsEmptyElement)
                        {
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (element)
                                    {
                                        case "baseid":
                                            // new Guid throws on malformed text, and the catch at
                                            // the end converts that into
                                            // WBXmlDeserializationException.
                                            _baseID = new Guid(reader.ReadString());
                                            break;
                                        case "associationid":
                                            _associationID = new Guid(reader.ReadString());
                                            break;
                                        case "name":
                                            _name = reader.ReadString();
                                            break;
                                        case "description":
                                            _description = reader.ReadString();
                                            break;
                                        case "associated":
                                            // Only True or False in any case are accepted; other
                                            // text fails the whole read.
                                            _associated = Convert.ToBoolean(reader.ReadString());
                                            break;
                                        case "formtype":
                                            // An unknown or malformed FormType falls back to None
                                            // instead of failing; matching of member names ignores
                                            // case.
                                            try
                                            {
                                                _formType = (WBLaunchFormType)Enum.Parse(typeof(WBLaunchFormType), reader.ReadString(), true);
                                            }
                                            catch { _formType = WBLaunchFormType.None; }
                                            break;
                                        case "formurl":
                                            _formURL = reader.ReadString();
                                            break;
                                        case "redirecturl":
                                            _redirectURL = reader.ReadString();
                                            break;
                                        case "parameters":
                                            // Moves from the Parameters wrapper onto the
                                            // collection's own root element, which the serializer
                                            // then reads as a whole.
                                            reader.Read();
                                            // When the inner element is empty the collection from
                                            // _initializeDefaults is kept.
                                            if (!reader.IsEmptyElement)
                                            {
                                                var serializer = new XmlSerializer(_parameters.GetType(), "http://sysabex.com/wbinterface/");
                                                _parameters = (WBWorkflowParameterCollection)serializer.Deserialize(reader);
                                            }
                                            break;
                                        // Unknown elements are walked into rather than skipped, so
                                        // a nested child with a known name would still set that
                                        // field.
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // Returns on the outer element's end tag, leaving the reader
                                    // positioned on it.
                                    if (element == endElement)
                                        return;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Keeps the current node's outer XML in the exception and closes the reader,
                    // so nothing more can be read after the error.
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
        }

        /// <summary>
        /// Fills the element that XmlSerializer has already opened; the caller closes it.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // Must precede the child elements, since an XmlWriter rejects attributes after
            // content.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            // Guid and bool text written here round-trips through new Guid and Convert.ToBoolean
            // in ReadXml.
            writer.WriteElementString("BaseID", _baseID.ToString());
            writer.WriteElementString("AssociationID", _associationID.ToString());
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("Description", _description);
            writer.WriteElementString("Associated", _associated.ToString());

            writer.WriteElementString("FormType", _formType.ToString());
            writer.WriteElementString("FormURL", _formURL);
            writer.WriteElementString("RedirectURL", _redirectURL);

            // The wrapper sits in the interface namespace, and the serializer writes the
            // collection's root element inside it, the nesting ReadXml undoes with its extra Read.
            writer.WriteStartElement("Parameters", "http://sysabex.com/wbinterface/");
            var serializer = new XmlSerializer(_parameters.GetType(), "http://sysabex.com/wbinterface/");
            serializer.Serialize(writer, _parameters);
            writer.WriteEndElement();
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBSiteInfoWorkflow"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                // A fresh schema per access; every field is declared as a string, so the Guid,
                // boolean and enum forms are enforced only by ReadXml.
                WBSchema result = new WBSchema(SchemaName, false);

                result.AddElement("BaseID", "string");
                result.AddElement("AssociationID", "string");
                result.AddElement("Name", "string");
                result.AddElement("Description", "string");
                result.AddElement("Associated", "string");

                result.AddElement("FormType", "string");
                result.AddElement("FormURL", "string");
                result.AddElement("RedirectURL", "string");

                // The parameter schema must be included so the Parameters element can refer to its
                // type by name.
                result.Include(WBWorkflowParameterCollection.Schema);
                result.AddCollection("Parameters", WBWorkflowParameterCollection.SchemaName);

                return result;
            }
        }

        /// <summary>
        /// XmlSerializer calls this with its schema set; the schema is added there and its complex
        /// type returned for WBSiteInfoWorkflow.
        /// </summary>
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
