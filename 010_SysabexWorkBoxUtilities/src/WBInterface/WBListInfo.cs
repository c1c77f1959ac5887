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
    /// Describes the reply of the list-page information call: list details and the workflows
    /// defined for the list. The XmlSchemaProvider attribute points the serializer to GetWBSchema.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    /// <summary>
    /// This class represents the object model of the XML response from the WorkBox Interface for GetListPageInformation service calls.<br/>
    /// To find out more details of this class, please read more about the GetListPageInformation function in the WorkBox documentation.
    /// </summary>
    /// <remarks>
    /// This class uses the serializer and deserializer classes of the System.Xml.Serialization namespace.<br/>
    /// Furthermore, it inherits its base functionality from the <see cref="WBInterfaceBase"/> base class that implements
    /// the <see cref="System.Xml.Serialization.IXmlSerializable"/> interface.<br/>
    /// Since the XML Web service responses include information not defined in the WSDL, we cannot use the simple XSD.exe tool<br/>
    /// to generate the proxy classes.
    /// </remarks>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public sealed class WBListInfo : WBInterfaceBase
    {
        /// <summary>
        /// Must be the namespace used for the ListWBWorkflows wrapper and for the serializer that
        /// reads it back.
        /// </summary>
        private const string XmlNamespaceUri = "http://vendor.example/wbinterface/";
        private const string InterfaceVersion = "2.3.0.1190";

        private string _listName;
        private Guid _listID;
        private string _listUrl;
        private string _listDefaultViewUrl;
        private WBListInfoWorkflowCollection _listWBWorkflows;

        #region Constructors

        /// <summary>
        /// Class constructor. Initializes the class instance.
        /// </summary>
        public WBListInfo()
        {
            // Created here so ListWBWorkflows is not null on a new instance before any XML is
            // read.
            this._listWBWorkflows = new WBListInfoWorkflowCollection();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the name of the SharePoint list.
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
        /// Gets or sets the ID of the SharePoint list.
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
        /// Gets or sets the URL of the SharePoint list.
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
        /// Gets or sets the URL of the default view of the SharePoint list.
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
        /// Gets or sets the WorkBox workflows defined for the SharePoint list.
        /// </summary>
        public WBListInfoWorkflowCollection ListWBWorkflows
        {
            get
            {
                return this._listWBWorkflows;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set
            {
                this._listWBWorkflows = value;
            }
        }

        #endregion Properties

        #region Abstract method delegations
        /// <summary>
        /// Implements <see cref="WBInterfaceBase._initializeDefaults"/>.
        /// </summary>
        protected override void _initializeDefaults()
        {
            // ReadXml calls this first, so a reused instance does not keep values from an earlier
            // reply. Elements that are missing keep these defaults.
            this._listDefaultViewUrl = string.Empty; //set to default if not there
            this._listID = Guid.Empty;
            this._listName = string.Empty;  //set to default if not there
            this._listUrl = string.Empty;   //set to default if not there
            this._listWBWorkflows = new WBListInfoWorkflowCollection();
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.GetSchema"/>.
        /// </summary>
        /// <returns>Returns <code>null</code>.</returns>
        public override XmlSchema GetSchema()
        {
            // Returns null because GetWBSchema supplies the schema through the XmlSchemaProvider
            // attribute.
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

            // A self-closing root has no end tag to stop the loop, so the defaults are returned.
            if (!reader.IsEmptyElement)
            {
                string ownElementName = reader.Name.ToLowerInvariant();
                string currentElement = string.Empty;
                try
                {
                    if (reader.HasAttributes)
                    {
                        // A missing or unreadable Version attribute is ignored and does not stop
                        // the read.
                        try { this.Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    // read the current node
                    while (reader.Read())
                    {
                        // Self-closing children such as <ListUrl/> keep their defaults.
                        if (!reader.IsEmptyElement)
                        {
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
                                            // Text that is not a GUID throws here, and the outer
                                            // catch wraps the error.
                                            this._listID = new Guid(reader.ReadString());
                                            break;
                                        case "listurl":
                                            this._listUrl = reader.ReadString();
                                            break;
                                        case "listdefaultviewurl":
                                            this._listDefaultViewUrl = reader.ReadString();
                                            break;
                                        case "listwbworkflows":
                                            // Moves from the ListWBWorkflows wrapper onto the
                                            // nested collection element that Deserialize expects.
                                            // If that inner element is self-closing, the
                                            // collection stays empty.
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                XmlSerializer ser = new XmlSerializer(this._listWBWorkflows.GetType(), XmlNamespaceUri);
                                                this._listWBWorkflows = (WBListInfoWorkflowCollection)ser.Deserialize(reader);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                // get out of the loop if the end node element is found
                                case XmlNodeType.EndElement:
                                    // Only the root's own end tag ends the read. It is compared in
                                    // lower case, like every child name.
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
                    // The remaining XML is saved in the exception before the reader is closed. The
                    // caller cannot go on reading from it.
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
            // Element order does not matter to ReadXml, which matches by name. The list ID is
            // written as a hyphenated Guid so new Guid can parse it.
            writer.WriteAttributeString("Version", InterfaceVersion);
            writer.WriteElementString("ListName", this._listName);
            writer.WriteElementString("ListID", this._listID.ToString());
            writer.WriteElementString("ListUrl", this._listUrl);
            writer.WriteElementString("ListDefaultViewUrl", this._listDefaultViewUrl);

            // The wrapper element is needed because ReadXml steps past it before deserialising the
            // collection.
            writer.WriteStartElement("ListWBWorkflows", XmlNamespaceUri);
            XmlSerializer ser1 = new XmlSerializer(this._listWBWorkflows.GetType(), XmlNamespaceUri);
            ser1.Serialize(writer, this._listWBWorkflows);
            writer.WriteEndElement();
        }
        #endregion Abstract method delegations

        #region Schema

        /// <summary>
        /// Internal: Name of schema
        /// </summary>
        internal static string SchemaName
        {
            get { return "WBListInfo"; }
        }

        /// <summary>
        /// Internal: Returns Schema for XmlSchemaProviderAttribute
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                // The element names here must match those written by WriteXml for generated
                // proxies to line up with the XML.
                WBSchema schema = new WBSchema(WBListInfo.SchemaName, false);

                schema.AddElement("ListName", "string");
                schema.AddElement("ListID", "string");
                schema.AddElement("ListUrl", "string");
                schema.AddElement("ListDefaultViewUrl", "string");

                // The collection schema is included first so the ListWBWorkflows element can refer
                // to its type.
                schema.Include(WBListInfoWorkflowCollection.Schema);
                schema.AddCollection("ListWBWorkflows", WBListInfoWorkflowCollection.SchemaName);

                return schema;
            }
        }

        /// <summary>
        /// Called by XmlSerializer when writing web service client proxy class.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schema = WBListInfo.Schema;

            schemaSet.Add(schema.Schema);
            return schema.Type;
        }
        #endregion Schema
    }
}
