/*
 * Holds WBFieldInfo items. It finds them by internal name or title, and it adds new ones from a
 * name and title with an optional duplicate check. Each item is written to XML inside a
 * WBFieldInfoCollectionElement element by an XmlSerializer for WBFieldInfo, which runs that
 * class's ReadXml and WriteXml. ReadXml appends items until the closing tag of its starting
 * element. The static schema includes WBFieldInfo's schema for GetWBSchema.
 */
#region Using Directives

using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;

#endregion

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Represents a collection of field infos
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBFieldInfoCollection : WBInterfaceCollectionBase<WBFieldInfo>
    {
        #region Public Properties

        /// <summary>
        /// Gets the field info by universal name
        /// </summary>
        /// <value>The <see cref="WBFieldInfo"/>.</value>
        /// <param name="name">
        /// The universal name.
        /// </param>
        /// <returns>
        /// The <see cref="WBFieldInfo"/>
        /// </returns>
        public WBFieldInfo this[string name]
        {
            // Two passes using string.Equals, which is ordinal and case-sensitive. Any
            // Internalname match beats a Title match on an earlier item: with item 1 titled
            // "Status" and item 2 named "Status", this["Status"] returns item 2.
            get
            {
                foreach (WBFieldInfo field in this)
                {
					if (field.Internalname.Equals(name))
                    {
                        return field;
                    }
                }

                foreach (WBFieldInfo field in this)
                {
                    if (field.Title.Equals(name))
                    {
                        return field;
                    }
                }
                
                // Neither pass matched, so null is returned.
                return null;
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// When checkExistance is true, an item whose Internalname equals internalName exactly
        /// makes the call a no-op, and the title is not compared. When false, duplicates are added,
        /// and the indexer then returns the first of them.
        /// </summary>
        [Obfuscation(ApplyToMembers = false, Exclude = true)]
        internal void AddField(string internalName, string title, bool checkExistance)
        {
            if (checkExistance)
            {
                foreach (WBFieldInfo field in this)
                {
                    if (field.Internalname == internalName)
                        return;
                }
            }

            WBFieldInfo fieldInfo = new WBFieldInfo();

			fieldInfo.Internalname = internalName;
            fieldInfo.Title = title;

            // Appended at the end, so list order is insertion order, which is also the order
            // WriteXml writes.
            this.Add(fieldInfo);
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Initialize with default values
        /// </summary>
        protected override void _initializeDefaults()
        {
        }

        #endregion
        #region IXmlSerializable Members

        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            // The override is empty, so reading adds to the items already present.
            this._initializeDefaults();

            // A self-closing collection element yields no items.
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
                        // A self-closing wrapper holds no field and is skipped.
                        if (reader.IsEmptyElement)
                            continue;

                        string elementName = reader.Name.ToLowerInvariant();

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                switch (elementName)
                                {
                                    // Wrapper names are compared lowered; any other element is
                                    // passed over.
                                    case "wbfieldinfocollectionelement":
                                        {
                                            // Steps onto the field's own root element so the
                                            // serializer starts there.
                                            reader.Read();

                                            if (!(reader.IsEmptyElement))
                                            {
                                                // Create the XmlSerializer
                                                XmlSerializer xs =
                                                    new XmlSerializer(typeof(WBFieldInfo), "http://workbox.example/wbinterface/");

                                                // Deserialize
                                                this.Add(
                                                    (WBFieldInfo)xs.Deserialize(reader));
                                            }
                                        }
                                        break;
                                }
                                break;

                            case XmlNodeType.EndElement:
                                // Only the starting element's end tag stops the loop; the reader
                                // is left on it.
                                if (elementName == parentName)
                                    //we have finished our object
                                    return;
                                break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On failure the reader is closed after its remaining markup is saved into the
                    // thrown WBXmlDeserializationException.
                    string _parseData = reader.ReadOuterXml();

                    reader.Close();

                    throw new WBXmlDeserializationException(
                        this.ParseExceptionString, exc, _parseData);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Version attribute for the element the caller opened; ReadXml stores it into Version.
            writer.WriteAttributeString("Version", "2.3.0.1190");

            foreach (WBFieldInfo item in this)
            {
                // A wrapper per item lets ReadXml tell item boundaries by element name.
                writer.WriteStartElement("WBFieldInfoCollectionElement");

                // Create the XmlSerializer
                XmlSerializer xs = new XmlSerializer(typeof(WBFieldInfo), "http://workbox.example/wbinterface/");

                // Serialize
                xs.Serialize(writer, item);

                // write the end tag
                writer.WriteEndElement();
            }
        }

        #endregion
        #region Internal Schema

        internal static string SchemaName { get { return "WBFieldInfoCollection"; } }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema schema = new WBSchema(
                    WBFieldInfoCollection.SchemaName, true);

                // Including the field schema lets the element added next refer to WBFieldInfo's
                // schema name; a new WBSchema is built on each access.
                schema.Include(WBFieldInfo.Schema);

                schema.AddElement(WBFieldInfo.SchemaName);

                return schema;
            }
        }

        #endregion
        #region Public Schema

        /// <summary>
        /// Named by the XmlSchemaProvider attribute: adds the collection schema to the set and
        /// returns its complex type.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schemaInfo = WBFieldInfoCollection.Schema;
            schemaSet.Add(schemaInfo.Schema);
            return schemaInfo.Type;
        }

        #endregion
    }
}
