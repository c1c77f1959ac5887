/*
 * Describes one action a user can take on a workflow instance: its texts, the form to open, where
 * to redirect, and a set of parameters. ReadXml first resets every field through
 * _initializeDefaults. It then scans child elements by lower-cased name in any order, skipping
 * unknown and empty ones, and stops at the closing tag of the element it started on. A failure
 * inside that scan is rethrown as WBXmlDeserializationException carrying the raw XML, except a bad
 * FormType, which falls back to None. WriteXml writes a Version attribute and fixed child
 * elements, with the parameter collection nested under Parameters. Schema and GetWBSchema build
 * the matching schema type that XmlSchemaProvider uses.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// WBActionInfo class
	/// Contains the Workflow Action information
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBActionInfo : WBInterfaceBase
    {
        private string _name;
        private string _title;
        private string _description;
        private WBLaunchFormType _formType;
        private string _formURL;
        private string _redirectURL;
        private string _formHeader;
        private string _formFooter;
        private WBActionParameterCollection _parameters;
        /// <summary>
        /// Starts as Guid.Empty, and _initializeDefaults resets it to that. An empty or missing
        /// WorkflowInstanceId element leaves it at Guid.Empty.
        /// </summary>
        private Guid _workflowInstanceId = Guid.Empty;

        /// <summary>
        /// WBActionInfo constructor
        /// </summary>
        public WBActionInfo()
        {
            // Gives a freshly constructed object a non-null Parameters collection.
            // _initializeDefaults replaces it again at the start of ReadXml.
            this._parameters = new WBActionParameterCollection();
        }

        /// <summary>
        /// Name property
        /// </summary>
        public string Name
        {
            get { return _name; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _name = value; }
        }

        /// <summary>
        /// Title property
        /// </summary>
        public string Title
        {
            get { return _title; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _title = value; }
        }

        /// <summary>
        /// Description property
        /// </summary>
        public string Description
        {
            get { return _description; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _description = value; }
        }

        /// <summary>
        /// workflowInstanceId property
        /// </summary>
        public Guid WorkflowInstanceId
        {
            get { return _workflowInstanceId; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _workflowInstanceId = value; }
        }

        /// <summary>
        /// FormType property
        /// </summary>
        public WBLaunchFormType FormType
        {
            get { return _formType; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _formType = value; }
        }

        /// <summary>
        /// FormURL property
        /// </summary>
        public string FormURL
        {
            get { return _formURL; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _formURL = value; }
        }

        /// <summary>
        /// RedirectURL property
        /// </summary>
        public string RedirectURL
        {
            get { return _redirectURL; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _redirectURL = value; }
        }

        /// <summary>
        /// FormHeader property
        /// </summary>
        public string FormHeader
        {
            get { return _formHeader; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _formHeader = value; }
        }

        /// <summary>
        /// FormFooter property
        /// </summary>
        public string FormFooter
        {
            get { return _formFooter; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _formFooter = value; }
        }

        /// <summary>
        /// Parameters property
        /// </summary>
        public WBActionParameterCollection Parameters
        {
            get { return _parameters; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _parameters = value; }
        }

        /// <summary>
        /// A readonly property that returns a cleaned version of the Title
        /// </summary>
        public string ShortTitle
        {
            get
            {
                // Exactly two characters after the first colon are dropped, on the expectation of
                // a colon followed by one space. For example, "A:BC" gives "C", and "A:B" gives an
                // empty string without throwing.
                try
                {
                    // For "Approve: Send", IndexOf gives 7 and the substring from 9 is "Send".
                    // A title without a colon is returned whole. A null Title, or a colon as the
                    // last character, throws and yields an empty string.
                    int colon = this.Title.IndexOf(":");
                    return colon < 0 ? this.Title : this.Title.Substring(colon + 2);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Initialize the properties to their default values
        /// </summary>
        protected override void _initializeDefaults()
        {
            // Every field gets a non-null value, so elements that are missing or empty in the
            // input read back as empty strings, Guid.Empty, None or an empty collection.
            this._description = string.Empty;
            this._formFooter = string.Empty;
            this._formHeader = string.Empty;
            this._name = string.Empty;
            this._parameters = new WBActionParameterCollection();
            this._title = string.Empty;
            this._workflowInstanceId = Guid.Empty;
            this._formType = WBLaunchFormType.None;
            this._formURL = string.Empty;
            this._redirectURL = string.Empty;
        }

        /// <summary>
        /// Unused method necessary to inherit from IXmlSerializable
        /// </summary>
        public override System.Xml.Schema.XmlSchema GetSchema()
        {
            // XmlSchemaProvider on the class directs schema requests to GetWBSchema, so this null
            // is not used for schema export.
            return null;
        }

        /// <summary>
        ///  Read xml data to fill the object
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Runs before the empty-element check, so even an empty element leaves the object with
            // default values rather than earlier ones.
            this._initializeDefaults();
            if (reader.IsEmptyElement)
            {
                // No content to deserialize
                return;
            }
            // Remembers the starting element's name in lower case, so the loop can recognise this
            // object's own closing tag.
            string this_elementName = reader.Name.ToLowerInvariant();
            string thisElementName;
            XmlSerializer tempSerializer;
            string outerXml;
            try
            {
                // Read element attributes
                if (reader.HasAttributes)
                {
                    // If the element has attributes but none named Version, GetAttribute returns
                    // null and Version becomes null. With no attributes at all, Version keeps the
                    // base default.
                    try
                    { Version = reader.GetAttribute("Version"); }
                    catch { }
                }
                while (reader.Read())
                {
                    // Empty elements carry no value, so they are skipped and the matching field
                    // keeps its default. The check runs before the node-type test, so it applies
                    // to every empty element inside this one.
                    if (reader.IsEmptyElement)
                    {
                        continue;
                    }
                    thisElementName = reader.Name.ToLowerInvariant();
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (thisElementName)
                            {
                                case "name":
                                    // ReadString returns the element's text and leaves the reader
                                    // on its end tag, which the loop's next Read moves past.
                                    this._name = reader.ReadString();
                                    break;
                                case "title":
                                    this._title = reader.ReadString();
                                    break;
                                case "description":
                                    this._description = reader.ReadString();
                                    break;
                                case "workflowinstanceid":
                                    // A malformed GUID throws FormatException, and the outer catch
                                    // turns it into WBXmlDeserializationException.
                                    this._workflowInstanceId = new Guid(reader.ReadString());
                                    break;
                                case "formtype":
                                    // Parsing ignores case. A name not found in WBLaunchFormType
                                    // falls back to None instead of failing the whole read.
                                    try
                                    {
                                        this._formType = (WBLaunchFormType)Enum.Parse(typeof(WBLaunchFormType), reader.ReadString(), true);
                                    }
                                    catch
                                    {
                                        this._formType = WBLaunchFormType.None;
                                    }
                                    break;
                                case "formurl":
                                    this._formURL = reader.ReadString();
                                    break;
                                case "redirecturl":
                                    this._redirectURL = reader.ReadString();
                                    break;
                                case "formheader":
                                    this._formHeader = reader.ReadString();
                                    break;
                                case "formfooter":
                                    this._formFooter = reader.ReadString();
                                    break;
                                case "parameters":
                                    // Moves to the node after the Parameters start tag, which is
                                    // expected to be the collection element. If that element is
                                    // empty, the fresh collection from _initializeDefaults is
                                    // kept.
                                    reader.Read();
                                    if (!reader.IsEmptyElement)
                                    {
                                        // Uses the same default namespace as WriteXml. A mismatch
                                        // makes Deserialize reject the element, and the outer
                                        // catch then wraps the error.
                                        tempSerializer = new XmlSerializer(this._parameters.GetType(), "http://sysabex.com/wbinterface/");
                                        this._parameters = (WBActionParameterCollection)tempSerializer.Deserialize(reader);
                                    }
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Only the closing tag of the element ReadXml started on ends the
                            // method. ReadEndElement consumes that tag, so the reader sits just
                            // past this object.
                            if (thisElementName == this_elementName)
                            {
                                reader.ReadEndElement();
                                return;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Cache exception and raw XML data
                outerXml = reader.ReadOuterXml();
                // Closing the reader means the caller cannot continue reading the surrounding
                // document after this exception.
                reader.Close();
                throw new WBXmlDeserializationException(this.ParseExceptionString, ex, outerXml);
            }
            // Reached only if the input runs out before this element's closing tag.
            return;
        }

        /// <summary>
        /// Write data in XML format
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // Writes a fixed Version attribute, whatever value the Version property holds.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            // ReadXml matches these names case-insensitively and in any order. A null string is
            // written as an empty element, which ReadXml skips, so the field reads back as its
            // default.
            writer.WriteElementString("Name", this._name);
            writer.WriteElementString("Title", this._title);
            writer.WriteElementString("Description", this._description);
            writer.WriteElementString("WorkflowInstanceId", this._workflowInstanceId.ToString());
            writer.WriteElementString("FormType", this._formType.ToString());
            writer.WriteElementString("FormURL", this._formURL);
            writer.WriteElementString("RedirectURL", this._redirectURL);
            writer.WriteElementString("FormHeader", this._formHeader);
            writer.WriteElementString("FormFooter", this._formFooter);
            // Parameters is an outer element that holds the collection element XmlSerializer
            // writes. These are the two levels ReadXml steps through.
            writer.WriteStartElement("Parameters");
            XmlSerializer serializer = new XmlSerializer(this._parameters.GetType(), "http://sysabex.com/wbinterface/");
            serializer.Serialize(writer, this._parameters);
            writer.WriteEndElement();
        }

        /// <summary>
        /// WBSchemaProvider name
        /// </summary>
        internal static string SchemaName { get { return "WBActionInfo"; } }

        /// <summary>
        /// Schema object
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                WBSchema s = new WBSchema(WBActionInfo.SchemaName, false);
                // The element list mirrors WriteXml. Every scalar, including the GUID and the
                // enum, is declared as a string because each is written as text.
                s.AddElement("Name", "string");
                s.AddElement("Title", "string");
                s.AddElement("Description", "string");
                s.AddElement("WorkflowInstanceId", "string");
                s.AddElement("FormType", "string");
                s.AddElement("FormURL", "string");
                s.AddElement("RedirectURL", "string");
                s.AddElement("FormHeader", "string");
                s.AddElement("FormFooter", "string");
                // Includes the parameter collection's schema so that the Parameters entry can
                // refer to it by SchemaName.
                s.Include(WBActionParameterCollection.Schema);
                s.AddCollection("Parameters", WBActionParameterCollection.SchemaName);
                return s;
            }
        }

        /// <summary>
        /// GetSchemaType method (used for the XmlSchemaProvider attribute)
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            // Called through XmlSchemaProvider. It adds a freshly built schema to the set and
            // returns the complex type for this class.
            WBSchema s = Schema;
            schemaSet.Add(s.Schema);
            return s.Type;
        }
    }
}
