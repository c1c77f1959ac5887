/*
 * Holds a field's internal name and title, and reads and writes them as InternalName and Title
 * children of the element the caller opens. ReadXml resets both to empty strings first, then fills
 * whichever of the two elements it finds until the end tag of its starting element. Any failure
 * during that read is wrapped in WBXmlDeserializationException. The static schema members declare
 * the same two string elements for GetWBSchema, which the XmlSchemaProvider attribute names.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

#endregion

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBFieldInfo : WBInterfaceBase
    {
        #region Internal Schema

        internal static string SchemaName { get { return "WBFieldInfo"; } }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema schema = new WBSchema(
                    WBFieldInfo.SchemaName, false);

                // Element names and types match what WriteXml emits.
                schema.AddElement("InternalName", "string");
                schema.AddElement("Title", "string");

                return schema;
            }
        }

        #endregion
        #region Public Schema

        /// <summary>
        /// Registers the field schema in the set and returns its complex type.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schemaInfo = WBFieldInfo.Schema;
            schemaSet.Add(schemaInfo.Schema);
            return schemaInfo.Type;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the field's internal name
        /// </summary>
        public string Internalname
        {
            // Spelled Internalname here, while the XML element is InternalName;
            // WBFieldInfoCollection looks items up through this property.
            get { return this._internalName; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._internalName = value; }
        }

        /// <summary>
        /// Gets the field's title
        /// </summary>
        public string Title
        {
            get { return this._title; }
            
            [Obfuscation(ApplyToMembers = false, Exclude = true)]
            internal set { this._title = value; }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Set to empty by _initializeDefaults, which ReadXml runs before reading.
        /// </summary>
        private string _internalName;
        
        private string _title;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Initializes fields
        /// </summary>
        protected override void _initializeDefaults()
        {
            this._internalName = string.Empty;
            this._title = string.Empty;
        }

        #endregion
        #region IXmlSerializable Members

        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            // Clears both fields, so a missing element gives an empty string rather than a value
            // from an earlier read.
            this._initializeDefaults();

            // A self-closing element leaves both fields empty.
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
                        // A self-closing child such as <Title/> is skipped and keeps its empty
                        // default.
                        if (reader.IsEmptyElement)
                            continue;

                        string elementName = reader.Name.ToLowerInvariant();

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Matching is on lowered names, so InternalName and internalname
                                // both set the field; other names are ignored.
                                switch (elementName)
                                {
                                    case "internalname":
                                        // ReadString collects the element's text content, which is
                                        // empty for <InternalName></InternalName>.
                                        this._internalName = reader.ReadString();
                                        break;
                                    case "title":
                                        this._title = reader.ReadString();
                                        break;
                                }
                                break;

                            case XmlNodeType.EndElement:
                                // The end tag of the starting element ends the read, with the
                                // reader left on it.
                                if (elementName == parentName)
                                    //we have finished our object
                                    return;
                                break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The unread markup and the original exception go into the thrown
                    // WBXmlDeserializationException, after the reader is closed.
                    string _parseData = reader.ReadOuterXml();

                    reader.Close();

                    throw new WBXmlDeserializationException(
                        this.ParseExceptionString, exc, _parseData);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The attribute comes first because XmlWriter accepts attributes only before child
            // content.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            writer.WriteElementString("InternalName", this._internalName);
            writer.WriteElementString("Title", this._title);
        }

        #endregion
    }
}
