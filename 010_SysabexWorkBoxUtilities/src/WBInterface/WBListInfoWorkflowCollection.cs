/*
 * Holds WBListInfoWorkflow items, finds them by BaseID or by name, and converts the collection to
 * and from XML. Each item is written inside a WBListInfoWorkflowCollectionElement wrapper by its
 * own XmlSerializer, so the item's ReadXml and WriteXml do the field work. ReadXml here only finds
 * each wrapper, steps to the item inside it and adds the deserialized result. GetWBSchema supplies
 * a schema that includes the item's schema.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
#pragma warning disable CA1812

    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBListInfoWorkflowCollection : WBInterfaceCollectionBase<WBListInfoWorkflow>
    {
        /// <summary>
        /// Linear search returning the first item whose BaseID equals the key, or null when none
        /// does; among duplicate BaseIDs only the first is ever returned.
        /// </summary>
        public WBListInfoWorkflow this[Guid baseID]
        {
            get
            {
                foreach (WBListInfoWorkflow item in this)
                    if (item.BaseID == baseID)
                        return item;
                        
                return null;
            }
        }

        /// <summary>
        /// Same search on Name with ordinal, case-sensitive string equality, so "Approval" does not
        /// find "approval"; a null key matches an item whose Name is null.
        /// </summary>
        public WBListInfoWorkflow this[string name]
        {
            get
            {
                foreach (WBListInfoWorkflow item in this)
                    if (item.Name == name)
                        return item;

                return null;
            }
        }

        /// <summary>
        /// Does nothing, so ReadXml adds items to whatever the collection already holds rather than
        /// replacing them.
        /// </summary>
        protected override void _initializeDefaults()
        {
        }

        #region IXmlSerializable Members

        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            // An empty collection element adds nothing and leaves the reader where it is.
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
                        // Only wrapper elements cause work; every other node, including the item's
                        // own children after deserialization, passes through this loop.
                        if (!reader.IsEmptyElement)
                        {
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (element)
                                    {
                                        case "wblistinfoworkflowcollectionelement":
                                            // Moves from the wrapper to the item's root element;
                                            // when that element is empty nothing is added for this
                                            // wrapper.
                                            reader.Read();
                                            if (!reader.IsEmptyElement)
                                            {
                                                var serializer = new XmlSerializer(typeof(WBListInfoWorkflow), "http://sysabex.com/wbinterface/");
                                                // The serializer runs WBListInfoWorkflow.ReadXml on
                                                // the item element, so a malformed item surfaces
                                                // here and is wrapped by the catch below.
                                                Add((WBListInfoWorkflow)serializer.Deserialize(reader));
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // Returns while still on the collection's end tag.
                                    if (element == endElement)
                                        return;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Captures the current node's outer XML for the exception and closes the
                    // reader, so reading stops with the failure.
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Written first because attributes cannot follow child content on the current element.
            writer.WriteAttributeString("Version", "2.3.0.1190");

            foreach (WBListInfoWorkflow item in this)
            {
                writer.WriteStartElement("WBListInfoWorkflowCollectionElement");

                // A new serializer per item, bound to the item type and the interface namespace,
                // writes the item's root element inside the wrapper, matching the extra Read in
                // ReadXml.
                var serializer = new XmlSerializer(typeof(WBListInfoWorkflow), "http://sysabex.com/wbinterface/");
                serializer.Serialize(writer, item);

                writer.WriteEndElement();
            }
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBListInfoWorkflowCollection"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                // The collection schema includes the item schema so its element can refer to the
                // item type by WBListInfoWorkflow.SchemaName.
                var result = new WBSchema(SchemaName, true);

                result.Include(WBListInfoWorkflow.Schema);
                result.AddElement(WBListInfoWorkflow.SchemaName);

                return result;
            }
        }

        /// <summary>
        /// XmlSerializer calls this through the XmlSchemaProvider attribute, gets the schema added
        /// to its set and uses the returned complex type.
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
