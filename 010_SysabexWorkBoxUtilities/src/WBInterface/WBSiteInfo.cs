/*
 * Carries two lists of site-level workflows: the installed ones and those to be started. It
 * converts both to and from XML. WriteXml nests each list under its own wrapper element and hands
 * the list to XmlSerializer, which calls WBSiteInfoWorkflowCollection's ReadXml and WriteXml.
 * ReadXml scans child elements by lower-cased name in any order and stops at the closing tag of
 * the element it started on. Failures inside that scan are rethrown as
 * WBXmlDeserializationException with the raw XML. Schema and GetWBSchema describe the same shape
 * for XmlSchemaProvider.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Gets the installed workflows at the site level
    /// </summary>
    [XmlSchemaProvider("GetWBSchema"), Obfuscation(Exclude = true, ApplyToMembers = false)]
    public sealed class WBSiteInfo : WBInterfaceBase
    {

        /// <summary>
        /// Both collections are created in the constructor. ReadXml replaces either one wholesale
        /// when it meets a non-empty element for it.
        /// </summary>
        private WBSiteInfoWorkflowCollection _siteWBWorkflows;
        private WBSiteInfoWorkflowCollection _toBeStartedWorkflows;

        /// <summary>
        /// WBSiteInfo Constructor
        /// </summary>
        public WBSiteInfo()
        {
            this._siteWBWorkflows = new WBSiteInfoWorkflowCollection();
            this._toBeStartedWorkflows = new WBSiteInfoWorkflowCollection();
        }

        /// <summary>
        /// Collection of WBSiteInfoWorkflow objects
        /// </summary>
        public WBSiteInfoWorkflowCollection SiteWBWorkflows
        {
            get { return _siteWBWorkflows; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _siteWBWorkflows = value; }
        }

        /// <summary>
        /// Collection of WBSiteInfoWorkflow objects to be started
        /// </summary>
        public WBSiteInfoWorkflowCollection ToBeStartedWorkflows
        {
            get { return _toBeStartedWorkflows; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _toBeStartedWorkflows = value; }
        }

        /// <summary>
        /// Initialize the properties to their default values
        /// </summary>
        protected override void _initializeDefaults()
        {
           // Only the installed list is reset here. ToBeStartedWorkflows keeps its current
           // contents unless the input contains a non-empty ToBeStartedWorkflows element.
           _siteWBWorkflows = new WBSiteInfoWorkflowCollection();

        }

        /// <summary>
        /// Unused method necessary to inherit from IXmlSerializable
        /// </summary>
        public override System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read xml data to fill the object
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            this._initializeDefaults();
            // An empty element returns right after the reset, leaving SiteWBWorkflows empty.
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
                    // Version keeps the base default when the element has no attributes. If it has
                    // attributes but none named Version, Version becomes null.
                    try
                    { Version = reader.GetAttribute("Version"); }
                    catch { }
                }
                while (reader.Read())
                {
                    // Empty child elements are skipped, so an empty list wrapper leaves the
                    // matching collection as it is.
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
                                case "sitewbworkflows":
                                    // Steps from the wrapper's start tag to the collection element
                                    // inside it before deserializing.
                                    reader.Read();
                                    if (!reader.IsEmptyElement)
                                    {
                                        // The namespace must match the one WriteXml passes.
                                        // Otherwise Deserialize rejects the element and the catch
                                        // below wraps the error.
                                        tempSerializer = new XmlSerializer(this._siteWBWorkflows.GetType(), "http://sysabex.com/wbinterface/");
                                        this._siteWBWorkflows = (WBSiteInfoWorkflowCollection)tempSerializer.Deserialize(reader);
                                    }
                                    break;
                                case "tobestartedworkflows":
                                    reader.Read();
                                    if (!reader.IsEmptyElement)
                                    {
                                        tempSerializer = new XmlSerializer(this._toBeStartedWorkflows.GetType(), "http://sysabex.com/wbinterface/");
                                        this._toBeStartedWorkflows = (WBSiteInfoWorkflowCollection)tempSerializer.Deserialize(reader);
                                    }
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Returns on this object's own closing tag, leaving the reader
                            // positioned on that tag.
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
                // The reader is closed before the wrapped exception is thrown, so nothing more can
                // be read from it.
                reader.Close();
                throw new WBXmlDeserializationException(this.ParseExceptionString, ex, outerXml);
            }
        }

        /// <summary>
        /// Write data in XML format
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // A fixed Version string is written, not the value read into Version.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            // Each wrapper is given the interface namespace. ReadXml recognises wrappers by their
            // lower-cased element name alone.
            writer.WriteStartElement("SiteWBWorkflows", "http://sysabex.com/wbinterface/");
            XmlSerializer serializer = new XmlSerializer(this._siteWBWorkflows.GetType(), "http://sysabex.com/wbinterface/");
            // XmlSerializer writes the collection's own element inside the wrapper and calls
            // WBSiteInfoWorkflowCollection.WriteXml to fill it.
            serializer.Serialize(writer, this._siteWBWorkflows);
            writer.WriteEndElement();
            writer.WriteStartElement("ToBeStartedWorkflows", "http://sysabex.com/wbinterface/");
            XmlSerializer serializer2 = new XmlSerializer(this._toBeStartedWorkflows.GetType(), "http://sysabex.com/wbinterface/");
            serializer2.Serialize(writer, this._toBeStartedWorkflows);
            writer.WriteEndElement();
        }

        /// <summary>
        /// WBSchemaProvider name
        /// </summary>
        internal static string SchemaName { get { return "WBSiteInfo"; } }

        /// <summary>
        /// Schema object
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                // Includes the collection schema once and declares both list elements against its
                // SchemaName, mirroring the two wrappers in WriteXml.
                WBSchema s = new WBSchema(WBSiteInfo.SchemaName, false);
                s.Include(WBSiteInfoWorkflowCollection.Schema);
                s.AddCollection("SiteWBWorkflows", WBSiteInfoWorkflowCollection.SchemaName);
                s.AddCollection("ToBeStartedWorkflows", WBSiteInfoWorkflowCollection.SchemaName);
                return s;
            }
        }

        /// <summary>
        /// GetSchemaType method (used for the XmlSchemaProvider attribute)
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            // Entry point named by XmlSchemaProvider on the class. It registers the schema in the
            // set and returns its complex type.
            WBSchema s = Schema;
            schemaSet.Add(s.Schema);
            return s.Type;
        }
    }
}
