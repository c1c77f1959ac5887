/*
 * Carries a workflow record made of two Guids, a name and description, an association flag, three
 * start options, a launch form type with two URLs, and a parameter collection, and converts it to
 * and from XML by hand through IXmlSerializable. ReadXml first resets every field through
 * _initializeDefaults. It then walks the child elements by lower-cased name, fills the matching
 * field, and hands the nested Parameters element to an XmlSerializer for
 * WBWorkflowParameterCollection. WriteXml emits the same elements in the shape ReadXml expects,
 * and Schema with GetWBSchema describes that layout to XmlSerializer.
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
    /// XmlSerializer calls the static method named here to get this type's schema, which is why
    /// GetSchema below returns null.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBListInfoWorkflow : WBInterfaceBase
    {
        /// <summary>
        /// Creates the parameter collection up front because WriteXml calls _parameters.GetType()
        /// and would throw on a null field if the object were written before any ReadXml.
        /// </summary>
        public WBListInfoWorkflow()
        {
            _parameters = new WBWorkflowParameterCollection();
        }

        #region Properties

        /// <summary>
        /// Setters are internal, so outside this assembly these values are read-only and are filled
        /// by ReadXml or by code inside the assembly.
        /// </summary>
        public Guid BaseID { get { return _baseID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _baseID = value; } }
        public Guid AssociationID { get { return _associationID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _associationID = value; } }
        public string Name { get { return _name; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _name = value; } }
        public string Description { get { return _description; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _description = value; } }
        public bool Associated { get { return _associated; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _associated = value; } }

        public bool StartOnCreate { get { return _startOnCreate; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _startOnCreate = value; } }
        public bool StartOnChange { get { return _startOnChange; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _startOnChange = value; } }
        public bool AllowManualStart { get { return _allowManualStart; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _allowManualStart = value; } }

        public WBLaunchFormType FormType { get { return _formType; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _formType = value; } }
        public string FormURL { get { return _formURL; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _formURL = value; } }
        public string RedirectURL { get { return _redirectURL; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _redirectURL = value; } }

        /// <summary>
        /// Parameters can be replaced wholesale; ReadXml swaps in a newly deserialized collection
        /// rather than filling the existing one.
        /// </summary>
        public WBWorkflowParameterCollection Parameters { get { return _parameters; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _parameters = value; } }

        #endregion

        #region Variables

        private Guid    _baseID;
        private Guid    _associationID;
        private string  _name;
        private string  _description;
        private bool    _associated;
        
        private bool    _startOnCreate;
        private bool    _startOnChange;
        private bool    _allowManualStart;

        private WBLaunchFormType _formType;
        private string _formURL;
        private string _redirectURL;

        private WBWorkflowParameterCollection _parameters;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Resets every field to its empty value: Guid.Empty, empty strings, false flags, FormType
        /// None and a fresh parameter collection. ReadXml calls it first, so a field whose element
        /// is missing or empty in the input keeps this value rather than one left from an earlier
        /// read.
        /// </summary>
        protected override void _initializeDefaults()
        {
            _allowManualStart       = false;
            _associated             = false;
            _baseID                 = Guid.Empty;
            _associationID          = Guid.Empty;
            _description            = string.Empty;
            _name                   = string.Empty;
            _startOnChange          = false;
            _startOnCreate          = false;
            _parameters             = new WBWorkflowParameterCollection();
            _formType               = WBLaunchFormType.None;
            _formURL                = string.Empty;
            _redirectURL            = string.Empty;
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null because the schema is supplied through GetWBSchema and the
        /// XmlSchemaProvider attribute.
        /// </summary>
        public override XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on this object's start element; reads its children and leaves the
        /// reader after the matching end tag.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            // An empty start element such as <X/> has no children, so the else branch only steps
            // past it and all defaults stay.
            if (!reader.IsEmptyElement)
            {
                // Remembers the outer element's name, lower-cased, so the loop can stop on its
                // matching end tag.
                string endElement = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        // Any exception from reading the Version attribute is swallowed, so a bad
                        // attribute never stops the read.
                        try { Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    while (reader.Read())
                    {
                        // Empty child elements are skipped, so <Name/> leaves Name as the empty
                        // default and <Parameters/> keeps the fresh collection. End tags and text
                        // nodes never count as empty elements and pass this check.
                        if (!reader.IsEmptyElement)
                        {
                            // Names are compared lower-cased, so matching ignores case: BaseID,
                            // baseid and BASEID all fill the same field.
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (element)
                                    {
                                        case "baseid":
                                            // Text that is not a valid Guid throws
                                            // FormatException, which the outer catch turns into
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
                                            // Convert.ToBoolean accepts True or False in any case,
                                            // the form bool.ToString writes; any other text throws
                                            // and ends the read through the outer catch.
                                            _associated = Convert.ToBoolean(reader.ReadString());
                                            break;
                                        case "startoncreate":
                                            _startOnCreate = Convert.ToBoolean(reader.ReadString());
                                            break;
                                        case "startonchange":
                                            _startOnChange = Convert.ToBoolean(reader.ReadString());
                                            break;
                                        case "allowmanualstart":
                                            _allowManualStart = Convert.ToBoolean(reader.ReadString());
                                            break;
                                        case "formtype":
                                            // Unlike the other typed fields, a bad FormType does
                                            // not fail the read: parsing ignores case, and text
                                            // naming no enum member falls back to None.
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
                                            // Steps from the Parameters wrapper to the
                                            // collection's own root element written inside it by
                                            // WriteXml; the serializer then consumes that whole
                                            // element.
                                            reader.Read();
                                            // When the inner element is empty, the fresh
                                            // collection from _initializeDefaults stays.
                                            if (!reader.IsEmptyElement)
                                            {
                                                var serializer = new XmlSerializer(_parameters.GetType(), "http://sysabex.com/wbinterface/");
                                                _parameters = (WBWorkflowParameterCollection)serializer.Deserialize(reader);
                                            }
                                            break;
                                        // An unknown element is not skipped as a whole: the loop
                                        // walks into its children, and a nested element with a
                                        // known name would still set that field.
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // Only an end tag with the outer element's name ends the loop;
                                    // the reader is moved past it so the caller continues at the
                                    // next node.
                                    if (element == endElement)
                                    {
                                        reader.Read();
                                        return;
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Captures the current node's outer XML for the exception, then closes the
                    // reader, so no further reading is possible after a failure.
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
            else
                reader.Read();
        }

        /// <summary>
        /// Writes only the content; XmlSerializer has already opened the outer element and closes
        /// it afterwards.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // The attribute must be written before any child element, since an XmlWriter cannot
            // add attributes to an element once content has followed.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            // Guid.ToString and bool.ToString give text that new Guid and Convert.ToBoolean in
            // ReadXml parse back.
            writer.WriteElementString("BaseID", _baseID.ToString());
            writer.WriteElementString("AssociationID", _associationID.ToString());
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("Description", _description);
            writer.WriteElementString("Associated", _associated.ToString());

            writer.WriteElementString("StartOnCreate", _startOnCreate.ToString());
            writer.WriteElementString("StartOnChange", _startOnChange.ToString());
            writer.WriteElementString("AllowManualStart", _allowManualStart.ToString());

            // The enum is written by member name, which ReadXml parses back case-insensitively.
            writer.WriteElementString("FormType", _formType.ToString());
            writer.WriteElementString("FormURL", _formURL);
            writer.WriteElementString("RedirectURL", _redirectURL);

            // Parameters is a wrapper element in the interface namespace; the serializer writes
            // the collection's own root element inside it, the shape ReadXml unwraps with its
            // extra Read.
            writer.WriteStartElement("Parameters", "http://sysabex.com/wbinterface/");
            var serializer = new XmlSerializer(_parameters.GetType(), "http://sysabex.com/wbinterface/");
            serializer.Serialize(writer, _parameters);
            writer.WriteEndElement();
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBListInfoWorkflow"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                // Builds a new WBSchema on each access and declares every field as a string
                // element, so Guids, flags and FormType are checked only by ReadXml's parsing, not
                // by the schema.
                WBSchema result = new WBSchema(SchemaName, false);

                result.AddElement("BaseID", "string");
                result.AddElement("AssociationID", "string");
                result.AddElement("Name", "string");
                result.AddElement("Description", "string");
                result.AddElement("Associated", "string");

                result.AddElement("StartOnCreate", "string");
                result.AddElement("StartOnChange", "string");
                result.AddElement("AllowManualStart", "string");

                result.AddElement("FormType", "string");
                result.AddElement("FormURL", "string");
                result.AddElement("RedirectURL", "string");

                // The parameter collection's schema is included before the Parameters element
                // refers to its type by name.
                result.Include(WBWorkflowParameterCollection.Schema);
                result.AddCollection("Parameters", WBWorkflowParameterCollection.SchemaName);

                return result;
            }
        }

        /// <summary>
        /// XmlSerializer passes in its schema set; this adds the built schema to it and returns the
        /// complex type used for WBListInfoWorkflow.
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
