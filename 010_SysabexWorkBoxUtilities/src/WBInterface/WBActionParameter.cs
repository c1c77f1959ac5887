/*
 * Describes one action parameter: names, a description, a WBVariableType, a value kept as text, a
 * culture identifier for that text, and a string dictionary of extra properties. The typed Value
 * property converts between the stored text and an object through WBVariableTypeHelper, with the
 * culture taken from the LCID, so Type and LCID must be set before a typed value is assigned or
 * read. ReadXml and WriteXml map each field to its own child element by hand, handing the
 * properties dictionary to an XmlSerializer. The static schema members describe the same layout
 * for GetWBSchema.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

#endregion

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBActionParameter : WBInterfaceBase
    {
        #region Private Fields

        /// <summary>
        /// Culture identifier used to build the CultureInfo for parsing and formatting _value;
        /// _initializeDefaults sets it to the invariant culture's LCID.
        /// </summary>
        private int _lcid;

        private string _internalName;

        private string _title;

        private string _description;

        private WBVariableType _type;

        /// <summary>
        /// The value held as text; Value parses it on each read, while ValueString exposes it
        /// unchanged.
        /// </summary>
        private string _value;

        /// <summary>
        /// Initialized here and again in _initializeDefaults, and replaced by a new object when
        /// ReadXml finds a Properties element.
        /// </summary>
        private WBDictionary<string, string> _properties = new WBDictionary<string, string>();

        #endregion								    
        #region Internal Properties

        /// <summary>
        /// Position used by WBActionParameterComparer when the collection sorts its parameters; -1
        /// until something sets it. WriteXml does not write it, so it is lost in an XML round trip.
        /// </summary>
        internal int Index = -1; 

        [Obfuscation(ApplyToMembers = false, Exclude = true)]
        internal int LCID 
        { 
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            get { return this._lcid; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            set { this._lcid = value; } 
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the parameter's internal name
        /// </summary>
        public string InternalName
        {
            get { return this._internalName; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._internalName = value; }
        }

        /// <summary>
        /// Gets the title of the parameter
        /// </summary>
        public string Title
        {
            get { return this._title; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._title = value; }
        }

        /// <summary>
        /// Gets the description of the parameter
        /// </summary>
        public string Description
        {
            get { return this._description; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._description = value; }
        }

        /// <summary>
        /// Gets the type of the parameter value
        /// </summary>
        public WBVariableType Type
        {
            get { return this._type; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._type = value; }
        }

        /// <summary>
        /// Gets the value of the parameter
        /// </summary>
        public object Value
        {
            // Parses on every read, so changing Type or LCID changes what this returns for the
            // same stored text.
            get
            {
                object result = null;

                try
                {
                    // The CultureInfo is built inside the try, so an unknown LCID lands in the
                    // catch just like a failed parse.
                    result = WBVariableTypeHelper.Parse(
                        this.Type, this._value, new CultureInfo(this._lcid));
                }
                catch (Exception)
                {
                    // Any failure gives null, so a caller cannot tell unparsable text from a null
                    // value.
                    result = null;
                }

                return result;
            }

            set
            {
                // Unlike the getter there is no try here, so an unknown LCID or a failing
                // conversion throws to the caller.
                this._value = WBVariableTypeHelper.ToString(
                    this.Type, value, new CultureInfo(this._lcid));
            }
        }

        /// <summary>
        /// Raw access to the stored text, with no type conversion and no culture involved.
        /// </summary>
        internal string ValueString
        {
            get { return this._value; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            set { this._value = value; }
        }


        /// <summary>
        /// Gets the action parameter's user defined properties collection
        /// </summary>
        public WBDictionary<string, string> Properties
        {
            get { return this._properties; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._properties = value; }
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Initializes fields
        /// </summary>
        protected override void _initializeDefaults()
        {
            // Runs first in ReadXml, so any element absent from the XML keeps these values instead
            // of earlier ones: empty strings, invariant culture, type Object and a new empty
            // properties dictionary.
            this._description = string.Empty;
            this._internalName = string.Empty;
            this._lcid = CultureInfo.InvariantCulture.LCID;
            this._properties = new WBDictionary<string, string>();
            this._title = string.Empty;
            this._type = WBVariableType.Object;
            this._value = string.Empty;
            
        }
        
        #endregion
        #region IXmlSerializable Members

        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            this._initializeDefaults();

            // A self-closing element leaves every field at the defaults just set.
            if (!reader.IsEmptyElement)
            {
                string parentName = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        try
                        {
                            this.Version = reader.GetAttribute("Version");
                        }
                        catch
                        {
                        }
                    }

                    //read all the elements
                    while (reader.Read())
                    {
                        // Self-closing children such as <Title/> are skipped, so those fields keep
                        // their empty default.
                        if (reader.IsEmptyElement)
                            continue;

                        // Lowering the name makes matching case-insensitive: WriteXml emits
                        // InternalName, which matches the case "internalname". Any unlisted name
                        // is passed over.
                        string elementName = reader.Name.ToLowerInvariant();

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                switch (elementName)
                                {
                                    case "lcid":
                                        // Convert.ToInt32 throws on non-numeric text, which ends
                                        // the read through the catch below.
                                        this._lcid = Convert.ToInt32(reader.ReadString());
                                        break;
                                    case "internalname":
                                        this._internalName = reader.ReadString();
                                        break;
                                    case "title":
                                        this._title = reader.ReadString();
                                        break;
                                    case "description":
                                        this._description = reader.ReadString();
                                        break;
                                    case "type":
                                        // Enum.Parse here is case-sensitive and throws on an
                                        // unknown name, which also ends the read through the
                                        // catch.
                                        this._type = (WBVariableType)Enum.Parse(typeof(WBVariableType), reader.ReadString());
                                        break;
                                    case "value":
                                        this._value = reader.ReadString();
                                        break;
                                    case "properties":
                                        // Steps inside Properties so the reader stands on the
                                        // dictionary's root element, which the serializer in
                                        // WriteXml wrote there.
                                        reader.Read();
                                        if (!(reader.IsEmptyElement))
                                        {
                                            XmlSerializer xsProps = new XmlSerializer(this._properties.GetType(), "http://workbox.example/wbinterface/");
                                            // The dictionary object is replaced, not merged into.
                                            this._properties = (WBDictionary<string, string>)xsProps.Deserialize(reader);
                                        }
                                        break;
                                }
                                break;

                            case XmlNodeType.EndElement:
                                // Returns on the end tag of the element the read began on, leaving
                                // the reader positioned there.
                                if (elementName == parentName)
                                    //we have finished our object
                                    return;
                                break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The unread markup, the original exception and the parse message go into the
                    // thrown WBXmlDeserializationException; the reader is closed first.
                    string _parseData = reader.ReadOuterXml();

                    reader.Close();

                    throw new WBXmlDeserializationException(
                        this.ParseExceptionString, exc, _parseData);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The attribute must precede child content on an XmlWriter. The children follow in a
            // fixed order, although ReadXml accepts them in any order.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            writer.WriteElementString("LCID", this._lcid.ToString());
            writer.WriteElementString("InternalName", this._internalName);
            writer.WriteElementString("Title", this._title);
            writer.WriteElementString("Description", this._description);
            writer.WriteElementString("Type", this._type.ToString());
            // The stored text goes out unchanged, so the LCID written above must travel with it
            // for Value to parse it back the same way.
            writer.WriteElementString("Value", this._value);

            // Properties gets its own wrapper element in the same namespace given to the
            // serializer, and the dictionary is serialized inside it; ReadXml steps into this
            // wrapper before deserializing.
            writer.WriteStartElement("Properties", "http://workbox.example/wbinterface/");

            // Create the XmlSerializer
            XmlSerializer xs = new XmlSerializer(
                this._properties.GetType(), "http://workbox.example/wbinterface/");

            // Serialize
            xs.Serialize(writer, this._properties);

            // write the end tag
            writer.WriteEndElement();
        }

        #endregion
        #region Internal Schema

        internal static string SchemaName { get { return "WBActionParameter"; } }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema schema = new WBSchema(
                    WBActionParameter.SchemaName, false);

                // Every field, LCID and Type included, is declared as a string, matching the text
                // form they take in the XML.
                schema.AddElement("LCID", "string");
                schema.AddElement("InternalName", "string");
                schema.AddElement("Title", "string");
                schema.AddElement("Description", "string");
                schema.AddElement("Type", "string");
                schema.AddElement("Value", "string");

                // The dictionary schema is included so the Properties collection can refer to it
                // by WBDictionary's schema name.
                schema.Include(WBDictionary<string, string>.Schema);
                schema.AddCollection("Properties", WBDictionary<string, string>.SchemaName);

                return schema;
            }
        }

        #endregion
        #region Public Schema

        /// <summary>
        /// Called through the XmlSchemaProvider attribute: adds the parameter schema to the set and
        /// returns its complex type.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schemaInfo = WBActionParameter.Schema;
            schemaSet.Add(schemaInfo.Schema);
            return schemaInfo.Type;
        }

        #endregion
    }
}
