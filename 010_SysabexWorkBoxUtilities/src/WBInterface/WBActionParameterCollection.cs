/*
 * Holds WBActionParameter items, finds them by internal name or title, can sort them by their
 * Index, and reads and writes them as XML. Each item is wrapped in a
 * WBActionParameterCollectionElement element and passed to an XmlSerializer for WBActionParameter,
 * which in turn runs that class's ReadXml and WriteXml. ReadXml appends items until the closing
 * tag of the element it started on. The nested comparer orders items by Index for SortParameters.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

#endregion

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Represents a collection of action parameters
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBActionParameterCollection : WBInterfaceCollectionBase<WBActionParameter>
    {
        #region Public Properties

        /// <summary>
        /// Gets the action parameter by universal name
        /// </summary>
        /// <value>The <see cref="WBActionParameter"/>.</value>
        /// <param name="internalName">The internal name.</param>
        /// <returns></returns>
        public WBActionParameter this[string internalName]
        {
            // Two passes: any InternalName match wins over a Title match, even on a later item. If
            // item 1 has Title "a" and item 2 has InternalName "a", this["a"] returns item 2.
            get
            {
                foreach (WBActionParameter parameter in this)
                    if (parameter.InternalName == internalName)
                        return parameter;

                foreach (WBActionParameter parameter in this)
                    if (parameter.Title == internalName)
                        return parameter;

                // Neither pass matched; null is returned, not an exception.
                return null;
            }
        }

        #endregion
        #region Internal Methods
        
        [Obfuscation(ApplyToMembers = false, Exclude = true)]
        internal void SortParameters()
        {
            // Orders items by ascending Index, so parameters still at the default -1 come before
            // those at 0 or above.
            this.Sort(new WBActionParameterComparer());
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
            // The override is empty, so items read are appended after any already present.
            this._initializeDefaults();

            // A self-closing collection element yields no items and needs no end-tag search.
            if (!reader.IsEmptyElement)
            {
                string parentName = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        try
                        {
                            // Version is optional; null or any exception here leaves loading
                            // unaffected.
                            this.Version = reader.GetAttribute("Version");
                        }
                        catch
                        {
                        }
                    }

                    //read all the elements
                    while (reader.Read())
                    {
                        // Self-closing wrappers hold no item and are skipped.
                        if (reader.IsEmptyElement)
                            continue;

                        string elementName = reader.Name.ToLowerInvariant();

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                switch (elementName)
                                {
                                    // Only wrapper elements produce items. Any other element name
                                    // is passed over, and the loop continues into its content.
                                    case "wbactionparametercollectionelement":
                                        {
                                            // Moves from the wrapper's start tag onto the item's
                                            // own root element, where the serializer expects to
                                            // begin.
                                            reader.Read();

                                            if (!(reader.IsEmptyElement))
                                            {
                                                // Create the XmlSerializer
                                                XmlSerializer xs =
                                                    new XmlSerializer(typeof(WBActionParameter), "http://workbox.example/wbinterface/");

                                                // Deserialize
                                                this.Add(
                                                    (WBActionParameter)xs.Deserialize(reader));
                                            }
                                        }
                                        break;
                                }
                                break;

                            case XmlNodeType.EndElement:
                                // The matching end tag finishes the collection and leaves the
                                // reader on it; inner end tags keep the loop going.
                                if (elementName == parentName)
                                    //we have finished our object
                                    return;
                                break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On failure, the remaining markup is kept in the thrown
                    // WBXmlDeserializationException, and the reader is closed.
                    string _parseData = reader.ReadOuterXml();

                    reader.Close();

                    throw new WBXmlDeserializationException(
                        this.ParseExceptionString, exc, _parseData);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Written as an attribute before any child element, as XmlWriter requires.
            writer.WriteAttributeString("Version", "2.3.0.1190");

            foreach (WBActionParameter item in this)
            {
                // Items go out in current list order. Index is not part of the XML, so this order
                // is what a reader sees.
                writer.WriteStartElement("WBActionParameterCollectionElement");

                // Create the XmlSerializer
                XmlSerializer xs = new XmlSerializer(typeof(WBActionParameter), "http://workbox.example/wbinterface/");

                // Serialize
                xs.Serialize(writer, item);

                // write the end tag
                writer.WriteEndElement();
            }
        }

        #endregion
        #region Internal Schema

        internal static string SchemaName { get { return "WBActionParameterCollection"; } }

        internal static WBSchema Schema
        {
            get
            {
                WBSchema schema = new WBSchema(
                    WBActionParameterCollection.SchemaName, true);

                // Including the parameter schema lets the element added next refer to
                // WBActionParameter's schema name.
                schema.Include(WBActionParameter.Schema);

                schema.AddElement(WBActionParameter.SchemaName);

                return schema;
            }
        }

        #endregion
        #region Public Schema

        /// <summary>
        /// Entry point named by the XmlSchemaProvider attribute: registers the collection schema
        /// and returns its type.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schemaInfo = WBActionParameterCollection.Schema;
            schemaSet.Add(schemaInfo.Schema);
            return schemaInfo.Type;
        }

        #endregion

        #region Internal Class WBActionParameterComparer

        /// <summary>
        /// Ascending by Index: comparing Index 2 with Index 5 gives a negative result, so 2 sorts
        /// first; equal Index values compare as 0.
        /// </summary>
        internal class WBActionParameterComparer : IComparer<WBActionParameter>
        {
            public int Compare(WBActionParameter x, WBActionParameter y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }
        #endregion
    }
}
