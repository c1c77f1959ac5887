/*
 * Holds a solution's workflow definitions as WBWorkflowDefinitionShortInfo items and moves the
 * whole list to and from XML. WriteXml wraps each item in a
 * WBWorkflowDefinitionShortInfoCollectionElement and hands the item to an XmlSerializer built for
 * its type and namespace. ReadXml looks for those wrappers and passes the element inside each to
 * the same kind of serializer, which runs the item's own ReadXml. GetWBSchema gives XmlSerializer
 * a schema that names the item's schema.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// WBWorkflowDefinitionShortInfoCollection class
    /// Collection of the workflow definitions of a solution.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBWorkflowDefinitionShortInfoCollection : WBInterfaceCollectionBase<WBWorkflowDefinitionShortInfo>
    {

        /// <summary>
        /// Initializes properties to their default values (empty when possible)
        /// </summary>
        protected override void _initializeDefaults()
        {
        }

        /// <summary>
        /// WBSchemaProvider name
        /// </summary>
        internal static string SchemaName { get { return "WBWorkflowDefinitionShortInfoCollection"; } }

        /// <summary>
        /// Schema object
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                WBSchema s = new WBSchema(WBWorkflowDefinitionShortInfoCollection.SchemaName, true);
                // The item's schema is included before the element named after it is added, so
                // that element's type is part of the collection's schema.
                s.Include(WBWorkflowDefinitionShortInfo.Schema);
                s.AddElement(WBWorkflowDefinitionShortInfo.SchemaName);
                return s;
            }
        }

        /// <summary>
        /// GetSchemaType method (used for the XmlSchemaProvider attribute)
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema s = Schema;
            schemaSet.Add(s.Schema);
            return s.Type;
        }

        /// <summary>
        /// GetSchema method
        /// </summary>
        public override System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Readxml method
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            
            // _initializeDefaults is empty and nothing clears the list, so reading into a
            // collection that already holds items appends to them.
            _initializeDefaults();
            if (reader.IsEmptyElement)
            {
                // No content to deserialize
                return;
            }
            string this_elementName = reader.Name.ToLowerInvariant();
            string thisElementName;
            XmlSerializer tempSerializer;
            string outerXml;
            try
            {
                // Read element attributes
                if (reader.HasAttributes)
                {
                    try
                    { Version = reader.GetAttribute("Version"); }
                    catch { }
                }
                while (reader.Read())
                {
                    // Self-closing nodes, an empty wrapper among them, add no item.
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
                                // This must match the wrapper name WriteXml writes, in lower case.
                                // Other elements are read past without being kept.
                                case "wbworkflowdefinitionshortinfocollectionelement":
                                    // Steps from the wrapper to the item element inside it, which
                                    // Deserialize expects to be the current node.
                                    reader.Read();

                                    if (!reader.IsEmptyElement)
                                    {
                                        // The namespace must be the one WriteXml passes, or the
                                        // serializer will not accept the item's root element.
                                        tempSerializer = new XmlSerializer(typeof(WBWorkflowDefinitionShortInfo), "http://sysabex.com/wbinterface/");
                                        this.Add((WBWorkflowDefinitionShortInfo)tempSerializer.Deserialize(reader));
                                    }
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // The collection's own end tag ends the read; item and wrapper end
                            // tags have other names.
                            if (thisElementName == this_elementName)
                            {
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
                reader.Close();
                // Any failure, in the loop or inside an item's deserialization, is rethrown as
                // WBXmlDeserializationException carrying the raw XML of the node being read.
                throw new WBXmlDeserializationException(this.ParseExceptionString, ex, outerXml);
            }
        }

        /// <summary>
        /// WriteXml method
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Version", "2.3.0.1190");
            XmlSerializer serializer;
            foreach (WBWorkflowDefinitionShortInfo item in this )
            {
                // Each item becomes a wrapper element holding the item's own element, which
                // XmlSerializer writes around the item's WriteXml output of Version, Name,
                // ListTitle and WorkflowType.
                writer.WriteStartElement("WBWorkflowDefinitionShortInfoCollectionElement");
                serializer = new XmlSerializer(typeof(WBWorkflowDefinitionShortInfo), "http://sysabex.com/wbinterface/");
                serializer.Serialize(writer, item);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// WBWorkflowDefinitionShortInfoCollection constructor
        /// </summary>
        public WBWorkflowDefinitionShortInfoCollection()
        {
        }
    }

}
