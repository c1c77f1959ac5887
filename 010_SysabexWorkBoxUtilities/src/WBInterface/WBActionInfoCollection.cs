/*
 * Holds WBActionInfo items and maps them to and from XML by hand. WriteXml wraps each item in a
 * WBActionInfoCollectionElement element and hands it to an XmlSerializer for WBActionInfo. ReadXml
 * walks the reader until the closing tag of the element it started on, deserializing each
 * wrapper's content back into the list. The static Schema property builds a WBSchema that includes
 * the item schema, and GetWBSchema, named by the XmlSchemaProvider attribute, adds it to a schema
 * set. The string indexer looks items up by Name, then Title, then ShortTitle.
 */
#region Using Derectives

using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

#endregion

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Represents a collection of action infos
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBActionInfoCollection : WBInterfaceCollectionBase<WBActionInfo>
    {
        #region Public Properties

        /// <summary>
        /// Gets the action info by universal name
        /// </summary>
        /// <value>The <see cref="WBActionInfo"/>.</value>
        /// <param name="name">
        /// The universal name.
        /// </param>
        /// <returns>
        /// The <see cref="WBActionInfo"/>
        /// </returns>
        public WBActionInfo this[string name]
        {
            // Three separate passes give any Name match priority over any Title match, and Title
            // over ShortTitle. With item A titled "x" and item B named "x", this["x"] returns B
            // even though A comes first; within one pass the first item in list order wins.
            get
            {
                //first check by Name
                foreach (WBActionInfo action in this)
                    if (action.Name == name)
                        return action;

                //second check by Title
                foreach (WBActionInfo action in this)
                    if (action.Title == name)
                        return action;

                //third check by short title
                foreach (WBActionInfo action in this)
                    if (action.ShortTitle == name)
                        return action;
                
                // No match in any pass gives null rather than an exception, so callers must check
                // the result.
                return null;
            }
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
            // The override is empty, so reading appends to whatever items the collection already
            // holds instead of replacing them.
            this._initializeDefaults();

            // A self-closing element has no children and no end tag, so the loop would never meet
            // a matching EndElement; such an element is read as no items at all.
            if (!reader.IsEmptyElement)
            {
                // Name of the element the reader stands on when called, lowered so the end-tag
                // test below is case-insensitive.
                string parentName = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        try
                        {
                            // A missing Version attribute gives null, and any exception from this
                            // lookup is swallowed so the items still load.
                            this.Version = reader.GetAttribute("Version");
                        }
                        catch
                        {
                        }
                    }

                    //read all the elements
                    while (reader.Read())
                    {
                        if (reader.IsEmptyElement)
                            continue;

                        string elementName = reader.Name.ToLowerInvariant();

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                switch (elementName)
                                {
                                    case "wbactioninfocollectionelement":
                                        {
                                            reader.Read();

                                            if (!(reader.IsEmptyElement))
                                            {
                                                // Create the XmlSerializer
                                                XmlSerializer xs =
                                                    new XmlSerializer(typeof(WBActionInfo), "http://workbox.example/wbinterface/");

                                                // Deserialize
                                                this.Add(
                                                    (WBActionInfo)xs.Deserialize(reader));
                                            }
                                        }
                                        break;
                                }
                                break;

                            case XmlNodeType.EndElement:
                                // Only the end tag of the starting element ends the read; end tags
                                // of nested elements fall through. The reader is left positioned
                                // on that end tag.
                                if (elementName == parentName)
                                    //we have finished our object
                                    return;
                                break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On any failure the remaining markup of the current node is captured, the
                    // reader is closed, and a WBXmlDeserializationException carrying the original
                    // exception and that markup is thrown, so the reader cannot be used
                    // afterwards.
                    string _parseData = reader.ReadOuterXml();

                    reader.Close();

                    throw new WBXmlDeserializationException(
                        this.ParseExceptionString, exc, _parseData);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The version goes out as an attribute on the element the caller has already opened,
            // which ReadXml stores back into Version.
            writer.WriteAttributeString("Version", "2.3.0.1190");

            foreach (WBActionInfo item in this)
            {
                // One wrapper per item lets ReadXml find item boundaries by name; items are
                // written in list order.
                writer.WriteStartElement("WBActionInfoCollectionElement");

                // Create the XmlSerializer
                XmlSerializer xs = new XmlSerializer(typeof(WBActionInfo), "http://workbox.example/wbinterface/");

                // Serialize
                xs.Serialize(writer, item);

                // write the end tag
                writer.WriteEndElement();
            }
        }

        #endregion
        #region Internal Schema

        internal static string SchemaName { get { return "WBActionInfoCollection"; } }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema schema = new WBSchema(
                    WBActionInfoCollection.SchemaName, true);

                // The item schema is included so the element added next can refer to
                // WBActionInfo's schema name; a new WBSchema is built on each access.
                schema.Include(WBActionInfo.Schema);

                schema.AddElement(WBActionInfo.SchemaName);

                return schema;
            }
        }
        
        #endregion
        #region Public Schema

        /// <summary>
        /// Called through the XmlSchemaProvider attribute: adds the built schema to the set and
        /// returns its complex type as the type of this class.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schemaInfo = WBActionInfoCollection.Schema;
            schemaSet.Add(schemaInfo.Schema);
            return schemaInfo.Type;
        }

        #endregion
    }
}
