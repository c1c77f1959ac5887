#region Using Directives

using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
#endregion Using Directives


namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// A list of workflow instances. Each one is written inside a
    /// WBItemInfoWorkflowCollectionElement wrapper, and ReadXml looks for exactly that name,
    /// compared in lower case.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    /// <summary>
    /// This class represents a custom collection of WorkBox workflow instance objects contained in WorkBox Interface responses.
    /// </summary>
    /// <remarks>
    /// This class uses the serializer and deserializer classes of the System.Xml.Serialization namespace.<br/>
    /// Furthermore, it inherits its base functionality from the <see cref="WBInterfaceCollectionBase{T}"/> base class.
    /// </remarks>
    public sealed class WBItemInfoWorkflowCollection : WBInterfaceCollectionBase<WBItemInfoWorkflow>
    {
        /// <summary>
        /// Must match the namespace the element serializers use in ReadXml and WriteXml, and the
        /// one the owning classes pass for this collection.
        /// </summary>
        private const string XmlNamespaceUri = "http://vendor.example/wbinterface/";
        private const string InterfaceVersion = "2.3.0.1190";

        #region Abstract method delegations
        /// <summary>
        /// Implements <see cref="WBInterfaceBase._initializeDefaults"/>.
        /// </summary>
        protected override void _initializeDefaults() { }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.GetSchema"/>.
        /// </summary>
        /// <returns>Returns <code>null</code>.</returns>
        public override XmlSchema GetSchema()
        {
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

            // A self-closing collection element such as <RunningWBWorkflows/> leaves the
            // collection as it was.
            if (!reader.IsEmptyElement)
            {
                string ownElementName = reader.Name.ToLowerInvariant();
                string currentElement = string.Empty;
                try
                {
                    if (reader.HasAttributes)
                    {
                        try { this.Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    // read the current node
                    while (reader.Read())
                    {
                        // A self-closing wrapper element is skipped and adds no entry.
                        if (!reader.IsEmptyElement)
                        {
                            currentElement = reader.Name.ToLowerInvariant();
                            switch (reader.NodeType)
                            {
                                // get values from start elements
                                case XmlNodeType.Element:
                                    switch (currentElement)
                                    {
                                        // Only wrapper elements are acted on. Workflow elements
                                        // that are not inside a wrapper are ignored and are not
                                        // added.
                                        case "wbiteminfoworkflowcollectionelement":
                                            // Moves from the wrapper onto the workflow element
                                            // inside it, which is where Deserialize must start.
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                // A new serializer is built for each element. It has
                                                // to use the same namespace as WriteXml.
                                                XmlSerializer ser = new XmlSerializer(typeof(WBItemInfoWorkflow), XmlNamespaceUri);
                                                this.Add((WBItemInfoWorkflow)ser.Deserialize(reader));
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                // get out of the loop if the end node element is found
                                case XmlNodeType.EndElement:
                                    // The loop ends on the collection's own end tag. The wrappers'
                                    // end tags have other names, so they do not stop it.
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
                    // The remaining XML is saved for the exception, and then the reader is closed
                    // and cannot be used again.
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
            writer.WriteAttributeString("Version", InterfaceVersion);

            // Items are written in the order the collection returns them, and ReadXml adds them
            // back in document order. An empty collection writes only the Version attribute.
            foreach (WBItemInfoWorkflow workflowInstance in this)
            {
                writer.WriteStartElement("WBItemInfoWorkflowCollectionElement");
                XmlSerializer ser = new XmlSerializer(typeof(WBItemInfoWorkflow), XmlNamespaceUri);
                ser.Serialize(writer, workflowInstance);
                writer.WriteEndElement();
            }
        }
        #endregion Abstract method delegations

        #region Schema

        /// <summary>
        /// Internal: Name of schema
        /// </summary>
        internal static string SchemaName
        {
            get { return "WBItemInfoWorkflowCollection"; }
        }

        /// <summary>
        /// Internal: Returns Schema for XmlSchemaProviderAttribute
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                // The second argument is true here and false for the single-object schemas. Only
                // the collection schemas pass true.
                WBSchema schema = new WBSchema(WBItemInfoWorkflowCollection.SchemaName, true);

                // The element type's schema is included before it is added, so its type name
                // resolves.
                schema.Include(WBItemInfoWorkflow.Schema);
                schema.AddElement(WBItemInfoWorkflow.SchemaName);

                return schema;
            }
        }

        /// <summary>
        /// Called by XmlSerializer when writing web service client proxy class.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schema = WBItemInfoWorkflowCollection.Schema;

            schemaSet.Add(schema.Schema);
            return schema.Type;
        }
        #endregion Schema

    }
}
