#region Using Directives

using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
#endregion Using Directives

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Describes the reply of the item-page information call. The XmlSchemaProvider attribute names
    /// the static GetWBSchema method below, which the serializer calls to get the type's schema.
    /// The property setters are internal, so code outside this assembly can only fill an instance
    /// through ReadXml.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    /// <summary>
    /// This class represents the object model of the XML response from the WorkBox Interface for GetItemPageInformation service calls.<br/>
    /// To find out more details of this class, please read more about the GetItemPageInformation function in the WorkBox documentation.
    /// </summary>
    /// <remarks>
    /// This class uses the serializer and deserializer classes of the System.Xml.Serialization namespace.<br/>
    /// Since the XML Web service responses include information not defined in the WSDL, we cannot use the simple XSD.exe tool<br/>
    ///  to generate the proxy classes.
    /// </remarks>
    public sealed class WBItemInfo : WBInterfaceBase
    {
        /// <summary>
        /// This namespace must match the one used for the nested collection serializers in ReadXml
        /// and WriteXml, or the inner elements will not be recognised when read back.
        /// </summary>
        private const string XmlNamespaceUri = "http://vendor.example/wbinterface/";
        /// <summary>
        /// Written as the Version attribute by WriteXml. ReadXml stores whatever Version arrives in
        /// the incoming XML instead of this value.
        /// </summary>
        private const string InterfaceVersion = "2.3.0.1190";

        private string _listName;
        private Guid _listID;
        private string _listUrl;
        private string _listDefaultViewUrl;
        private Int32 _itemID;
        private WBListInfoWorkflowCollection _toBeStartedWorkflows;
        private WBItemInfoWorkflowCollection _runningWBWorkflows;
        private WBItemInfoWorkflowCollection _completedWBWorkflows;
        private WBFieldInfoCollection _fieldsAllowedToDisplay;
        private WBFieldInfoCollection _fieldsAllowedToEdit;
        #region Constructors
        /// <summary>
        /// Class constructor. Initializes the class.
        /// </summary>
        public WBItemInfo()
        {
            // The collections are created here so a new instance never returns null from the
            // collection properties, even before any XML has been read.
            this._toBeStartedWorkflows = new WBListInfoWorkflowCollection();
            this._runningWBWorkflows = new WBItemInfoWorkflowCollection();
            this._completedWBWorkflows = new WBItemInfoWorkflowCollection();
            this._fieldsAllowedToDisplay = new WBFieldInfoCollection();
            this._fieldsAllowedToEdit = new WBFieldInfoCollection();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the name of the SharePoint list containing the instance of interest.
        /// </summary>
        public string ListName
        {
            get
            {
                return this._listName;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._listName = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the SharePoint list containing the instance of interest.
        /// </summary>
        public Guid ListID
        {
            get
            {
                return this._listID;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._listID = value;
            }
        }

        /// <summary>
        /// Gets or sets the URL of the SharePoint list containing the instance of interest.
        /// </summary>
        public string ListUrl
        {
            get
            {
                return this._listUrl;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._listUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the URL of the default view of the SharePoint list containing the instance of interest.
        /// </summary>
        public string ListDefaultViewUrl
        {
            get
            {
                return this._listDefaultViewUrl;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._listDefaultViewUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the item (row) containing the instance of interest.
        /// </summary>
        public Int32 ItemID
        {
            get
            {
                return this._itemID;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._itemID = value;
            }
        }

        /// <summary>
        /// Gets or sets the WorkBox workflows of the SharePoint list that have not been started/created yet.
        /// </summary>
        public WBListInfoWorkflowCollection ToBeStartedWorkflows
        {
            get
            {
                return this._toBeStartedWorkflows;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._toBeStartedWorkflows = value;
            }
        }

        /// <summary>
        /// Gets or sets the WorkBox workflows of the SharePoint list item that have been started but are not completed until now.
        /// </summary>
        /// <remarks>The InstanceID attribute of the elements of this collection always has a valid GUID value.</remarks>
        public WBItemInfoWorkflowCollection RunningWBWorkflows
        {
            get
            {
                return this._runningWBWorkflows;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._runningWBWorkflows = value;
            }
        }

        /// <summary>
        /// Gets or sets the WorkBox workflows of the SharePoint list item that have been started and were completed.
        /// </summary>
        /// <remarks>The InstanceID attribute of the elements of this collection always has a valid GUID value.</remarks>
        public WBItemInfoWorkflowCollection CompletedWBWorkflows
        {
            get
            {
                return this._completedWBWorkflows;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._completedWBWorkflows = value;
            }
        }

        /// <summary>
        /// Gets or sets the fields of the current WorkBox workflow instance that can be displayed by the current user.
        /// </summary>
        public WBFieldInfoCollection FieldsAllowedToDisplay
        {
            get
            {
                return this._fieldsAllowedToDisplay;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._fieldsAllowedToDisplay = value;
            }
        }

        /// <summary>
        /// Gets or sets the fields of the current WorkBox workflow instance that can be edited by the current user.
        /// </summary>
        /// <remarks>
        /// This is a subset of <see cref="FieldsAllowedToDisplay"/>.
        /// </remarks>
        public WBFieldInfoCollection FieldsAllowedToEdit
        {
            get
            {
                return this._fieldsAllowedToEdit;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._fieldsAllowedToEdit = value;
            }
        }

        #endregion Properties

        #region Abstract method delegations
        /// <summary>
        /// Implements <see cref="WBInterfaceBase._initializeDefaults"/>.
        /// </summary>
        protected override void _initializeDefaults()
        {
            // Every field is reset here because ReadXml calls this first. A reused instance
            // therefore never keeps values from an earlier reply. Elements missing from the XML
            // leave the empty values: "" for strings, Guid.Empty, 0 and empty collections.
            this._completedWBWorkflows = new WBItemInfoWorkflowCollection();
            this._fieldsAllowedToDisplay = new WBFieldInfoCollection();
            this._fieldsAllowedToEdit = new WBFieldInfoCollection();
            this._itemID = 0;
            this._listDefaultViewUrl = string.Empty;
            this._listID = Guid.Empty;
            this._listName = string.Empty;
            this._listUrl = string.Empty;
            this._runningWBWorkflows = new WBItemInfoWorkflowCollection();
            this._toBeStartedWorkflows = new WBListInfoWorkflowCollection();
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.GetSchema"/>.
        /// </summary>
        /// <returns>Returns <code>null</code>.</returns>
        public override XmlSchema GetSchema()
        {
            // Returns null because the schema comes from GetWBSchema through the XmlSchemaProvider
            // attribute. Only that method feeds the schema set.
            return null;
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.ReadXml"/>.
        /// </summary>
        /// <param name="reader">A <see cref="http://msdn2.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</see></param>
        public override void ReadXml(XmlReader reader)
        {
            // initialize the values to the default property values
            this._initializeDefaults();

            // A self-closing root element such as <WBItemInfo/> has no content or end tag. Reading
            // on would run into the caller's following nodes, so the instance keeps the defaults
            // set above.
            if (!reader.IsEmptyElement)
            {
                // The root name is kept in lower case so the closing tag can be matched without
                // regard to case. Every child name is lowered the same way before it is compared.
                string ownElementName = reader.Name.ToLowerInvariant();
                string currentElement = string.Empty;
                try
                {
                    if (reader.HasAttributes)
                    {
                        // Version is optional. A failure while reading it is ignored so that a
                        // missing or odd attribute does not abort the whole read.
                        try { this.Version = reader.GetAttribute("Version"); }
                        catch{}
                    }

                    // read the current node
                    while (reader.Read())
                    {
                        // Self-closing children such as <ListUrl/> are skipped, so the matching
                        // field keeps its default instead of being read.
                        if (!reader.IsEmptyElement)
                        {
                            // The name is saved before the switch. The EndElement branch compares
                            // it against ownElementName to find this object's closing tag.
                            currentElement = reader.Name.ToLowerInvariant();
                            switch (reader.NodeType)
                            {
                                // get values from start elements
                                case XmlNodeType.Element:
                                    switch (currentElement)
                                    {
                                        case "listname":
                                            this._listName = reader.ReadString();
                                            break;
                                        case "listid":
                                            // new Guid throws FormatException on text that is not
                                            // a GUID. The outer catch turns that into a
                                            // WBXmlDeserializationException.
                                            this._listID = new Guid(reader.ReadString());
                                            break;
                                        case "listurl":
                                            this._listUrl = reader.ReadString();
                                            break;
                                        case "listdefaultviewurl":
                                            this._listDefaultViewUrl = reader.ReadString();
                                            break;
                                        case "itemid":
                                            // Convert.ToInt32 throws on text that is not a number
                                            // or that does not fit in 32 bits. Either error ends
                                            // up in the outer catch.
                                            this._itemID = Convert.ToInt32(reader.ReadString());
                                            break;
                                        case "tobestartedworkflows":
                                            // Steps from the wrapper element onto the nested
                                            // collection element, which is where Deserialize must
                                            // start. If that inner element is self-closing, the
                                            // empty default collection is kept.
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                // The serializer is given the same namespace that
                                                // WriteXml uses for the wrapper. The collection's
                                                // own ReadXml then consumes the nested element up to
                                                // its end tag.
                                                XmlSerializer ser = new XmlSerializer(this._toBeStartedWorkflows.GetType(), XmlNamespaceUri);
                                                this._toBeStartedWorkflows = (WBListInfoWorkflowCollection)ser.Deserialize(reader);
                                            }
                                            break;
                                        case "runningwbworkflows":
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                XmlSerializer ser = new XmlSerializer(this._runningWBWorkflows.GetType(), XmlNamespaceUri);
                                                this._runningWBWorkflows = (WBItemInfoWorkflowCollection)ser.Deserialize(reader);
                                            }
                                            break;
                                        case "completedwbworkflows":
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                XmlSerializer ser = new XmlSerializer(this._completedWBWorkflows.GetType(), XmlNamespaceUri);
                                                this._completedWBWorkflows = (WBItemInfoWorkflowCollection)ser.Deserialize(reader);
                                            }
                                            break;
                                        case "fieldsallowedtodisplay":
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                XmlSerializer ser = new XmlSerializer(this._fieldsAllowedToDisplay.GetType(), XmlNamespaceUri);
                                                this._fieldsAllowedToDisplay = (WBFieldInfoCollection)ser.Deserialize(reader);
                                            }
                                            break;
                                        case "fieldsallowedtoedit":
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                XmlSerializer ser = new XmlSerializer(this._fieldsAllowedToEdit.GetType(), XmlNamespaceUri);
                                                this._fieldsAllowedToEdit = (WBFieldInfoCollection)ser.Deserialize(reader);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                // get out of the loop if the end node element is found
                                case XmlNodeType.EndElement:
                                    // Leaving only on this object's own end tag means child end
                                    // tags, such as </ListName>, do not stop the loop. Because
                                    // names are compared in lower case, a child with the same name
                                    // as the root would also end the loop.
                                    if (currentElement == ownElementName)
                                        return;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The remaining XML from the current position is captured for the exception
                    // before the reader is closed. The reader cannot be used after this, so the
                    // caller cannot go on parsing the stream.
                    string furtherInformation = reader.ReadOuterXml();
                    reader.Close();
                    throw new WBXmlDeserializationException(ParseExceptionString, ex, furtherInformation);
                }
            }
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.WriteXml"/>.
        /// </summary>
        /// <param name="writer">A <see cref="http://msdn2.microsoft.com/en-us/library/system.xml.xmlwriter.aspx">XmlWriter</see></param>
        public override void WriteXml(XmlWriter writer)
        {
            // Child elements are written without a namespace, while the collection wrappers get
            // XmlNamespaceUri. ReadXml matches on local name only, so the order of the elements
            // written here does not matter when reading.
            writer.WriteAttributeString("Version", InterfaceVersion);
            writer.WriteElementString("ListName", this._listName);
            // Guid.ToString gives the hyphenated form, for example
            // 00000000-0000-0000-0000-000000000000, which new Guid in ReadXml accepts again.
            writer.WriteElementString("ListID", this._listID.ToString());
            writer.WriteElementString("ListUrl", this._listUrl);
            writer.WriteElementString("ListDefaultViewUrl", this._listDefaultViewUrl);
            writer.WriteElementString("ItemID", this._itemID.ToString());

            // Each collection is written inside a wrapper element that ReadXml steps past with
            // reader.Read() before deserialising. Removing the wrapper would make the reader skip
            // the collection's first element.
            writer.WriteStartElement("ToBeStartedWorkflows", XmlNamespaceUri);
            XmlSerializer ser1 = new XmlSerializer(this._toBeStartedWorkflows.GetType(), XmlNamespaceUri);
            ser1.Serialize(writer, this._toBeStartedWorkflows);
            writer.WriteEndElement();

            writer.WriteStartElement("RunningWBWorkflows", XmlNamespaceUri);
            XmlSerializer ser2 = new XmlSerializer(this._runningWBWorkflows.GetType(), XmlNamespaceUri);
            ser2.Serialize(writer, this._runningWBWorkflows);
            writer.WriteEndElement();

            writer.WriteStartElement("CompletedWBWorkflows", XmlNamespaceUri);
            XmlSerializer ser3 = new XmlSerializer(this._completedWBWorkflows.GetType(), XmlNamespaceUri);
            ser3.Serialize(writer, this._completedWBWorkflows);
            writer.WriteEndElement();

            writer.WriteStartElement("FieldsAllowedToDisplay", XmlNamespaceUri);
            XmlSerializer ser4 = new XmlSerializer(this._fieldsAllowedToDisplay.GetType(), XmlNamespaceUri);
            ser4.Serialize(writer, this._fieldsAllowedToDisplay);
            writer.WriteEndElement();

            writer.WriteStartElement("FieldsAllowedToEdit", XmlNamespaceUri);
            XmlSerializer ser5 = new XmlSerializer(this._fieldsAllowedToEdit.GetType(), XmlNamespaceUri);
            ser5.Serialize(writer, this._fieldsAllowedToEdit);
            writer.WriteEndElement();

        }
        #endregion Abstract method delegations

        #region Schema

        /// <summary>
        ///  Internal: Type name of schema
        /// </summary>
        internal static string SchemaName
        {
            get { return "WBItemInfo"; }
        }


        /// <summary>
        /// Internal: Returns Schema for XmlSchemaProviderAttribute
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                // Reading and writing code has to list the same element names as this schema, or
                // generated client proxies will not match the XML on the wire.
                WBSchema schema = new WBSchema(WBItemInfo.SchemaName, false);

                schema.AddElement("ListName", "string");
                // ListID and ItemID are declared as string because they are written as text and
                // parsed by hand in ReadXml.
                schema.AddElement("ListID", "string");
                schema.AddElement("ListUrl", "string");
                schema.AddElement("ListDefaultViewUrl", "string");
                schema.AddElement("ItemID", "string");

                // The collection's schema is included before the element that refers to its type,
                // so the type name can be resolved.
                schema.Include(WBListInfoWorkflowCollection.Schema);
                schema.AddCollection("ToBeStartedWorkflows", WBListInfoWorkflowCollection.SchemaName);

                // One include covers both the running and the completed collections, since both
                // use the same type.
                schema.Include(WBItemInfoWorkflowCollection.Schema);
                schema.AddCollection("RunningWBWorkflows", WBItemInfoWorkflowCollection.SchemaName);
                schema.AddCollection("CompletedWBWorkflows", WBItemInfoWorkflowCollection.SchemaName);

                schema.Include(WBFieldInfoCollection.Schema);
                schema.AddCollection("FieldsAllowedToDisplay", WBFieldInfoCollection.SchemaName);
                schema.AddCollection("FieldsAllowedToEdit", WBFieldInfoCollection.SchemaName);

                return schema;
            }
        }

        /// <summary>
        /// Called by XmlSerializer when writing web service client proxy class.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            // The schema is built anew on every call. The schema set receives the whole document,
            // while the complex type returned here is what the attribute needs.
            WBSchema schema = WBItemInfo.Schema;

            schemaSet.Add(schema.Schema);
            return schema.Type;
        }
    #endregion Schema
    }
}
