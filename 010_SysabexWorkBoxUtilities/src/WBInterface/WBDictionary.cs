/*
 * A Dictionary<K,V> that writes itself as XML. Each entry becomes an entity element,
 * WBDictionaryItem unless the constructor is given another name, holding Key and Value children.
 * When K and V are both string, the text is written and read directly. Otherwise each key and
 * value goes through an XmlSerializer for its type. ReadXml expects the reader on the dictionary's
 * own element and consumes through that element's end tag. The static schema members describe
 * entries with string Key and Value for GetWBSchema.
 */
#region Using Directives

using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml.Schema;

#endregion

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Represents a dictionary that is processing Xml serialization
    /// </summary>
    /// <typeparam name="K"></typeparam>
    /// <typeparam name="V"></typeparam>
    [XmlSchemaProvider("GetWBSchema"), XmlRoot("WBDictionary")]
    public sealed class WBDictionary<K, V> : Dictionary<K, V>, IXmlSerializable
    {
        #region Public Properties

        /// <summary>
        /// Gets the name of the item entity
        /// </summary>
        public string EntityName
        {
            get { return this._entityName; }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Element name for each entry. ReadXml demands this exact name through ReadStartElement,
        /// so writing and reading must use the same name.
        /// </summary>
        private string _entityName = "WBDictionaryItem";

        #endregion
        #region Public Constructors

        public WBDictionary()
        {
        }

        /// <summary>
        /// XmlSerializer creates instances through the parameterless constructor, so a dictionary
        /// read that way expects the default entity name.
        /// </summary>
        public WBDictionary(string entityName)
        {
            this._entityName = entityName;
        }

        #endregion
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Lowered with the current culture. The loops stop when the reader reaches a node of
            // this name, normally the dictionary's end tag.
            string parentName = reader.Name.ToLower();

            // Captured before moving, because after Read the reader is on the next node.
            bool isEmpty = reader.IsEmptyElement;

            // Moves past the start tag, or past the whole self-closing element when empty, which
            // is why the empty case returns without another read.
            reader.Read();

            try
            {
                if (isEmpty)
                    return;

                // For string pairs the text is read directly, with no serializer that would expect
                // its own root element inside Key and Value.
                if (typeof(K) == typeof(string) && typeof(V) == typeof(string))
                {
                    while (reader.Name.ToLower() != parentName)
                    {
                        reader.ReadStartElement(this._entityName);
                        reader.ReadStartElement("Key");
                        // <Key></Key> gives an empty string; the cast through object works because
                        // K is string in this branch.
                        K key = (K)(object)reader.ReadString();
                        reader.ReadEndElement();

                        reader.ReadStartElement("Value");
                        V value = (V)(object)reader.ReadString();
                        reader.ReadEndElement();

                        // Add throws on a duplicate key, so two entries with one key fail the
                        // whole read through the catch.
                        this.Add(key, value);

                        // After the Value end tag the reader normally stands on the entity's end
                        // tag. Consuming it here lets the next pass start on the next entity or on
                        // the dictionary's end tag.
                        if (reader.Name.Equals(this._entityName, StringComparison.CurrentCultureIgnoreCase) &&
                            reader.NodeType == XmlNodeType.EndElement)
                        {
                            reader.ReadEndElement();
                        }
                    }
                    
                }
                else
                {
                    // Each key and value is expected as a serializer root element inside Key and
                    // Value, which is the shape WriteXml produces.
                    XmlSerializer keySerializer = new XmlSerializer(typeof(K));
                    XmlSerializer valueSerializer = new XmlSerializer(typeof(V));

                    while (reader.Name.ToLower() != parentName)
                    {
                        reader.ReadStartElement(this._entityName);
                        reader.ReadStartElement("Key");
                        K key = (K)keySerializer.Deserialize(reader);
                        reader.ReadEndElement();

                        reader.ReadStartElement("Value");
                        V value = (V)valueSerializer.Deserialize(reader);
                        reader.ReadEndElement();

                        this.Add(key, value);

                        if (reader.Name.Equals(this._entityName, StringComparison.CurrentCultureIgnoreCase) &&
                            reader.NodeType == XmlNodeType.EndElement)
                        {
                            reader.ReadEndElement();
                        }
                    }
                }

                // Consumes the dictionary's own end tag, leaving the reader on whatever follows.
                reader.ReadEndElement();
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception with message WBDictionary and the
                // original as its inner exception. Entries added before the failure stay in the
                // dictionary.
                throw new Exception("WBDictionary", e);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (typeof(K) == typeof(string) && typeof(V) == typeof(string))
            {
                // Entries are written in the order the Keys enumeration yields them.
                foreach (K key in this.Keys)
                {
                    writer.WriteStartElement(this._entityName);
                    {
                        writer.WriteStartElement("Key");
                        writer.WriteString(key.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("Value");
                        V value = this[key];
                        // In this branch ToString returns the string itself; a null value makes
                        // this call throw.
                        writer.WriteString(value.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            else
            {
                // Serializers are created once per call and reused for every entry.
                XmlSerializer keySerializer = new XmlSerializer(typeof(K));
                XmlSerializer valueSerializer = new XmlSerializer(typeof(V));

                foreach (K key in this.Keys)
                {
                    writer.WriteStartElement(this._entityName);
                    {
                        writer.WriteStartElement("Key");
                        keySerializer.Serialize(writer, key);
                        writer.WriteEndElement();

                        writer.WriteStartElement("Value");
                        V value = this[key];
                        valueSerializer.Serialize(writer, value);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        #endregion

        #region Internal Schema

        internal static string SchemaName { get { return "WBDictionary"; } }

        internal static WBSchema Schema
        {
            get
            {
                // Declares Key and Value as strings whatever K and V are, and passes "Item" as a
                // third argument.
                WBSchema schema = new WBSchema(
                    WBDictionary<K, V>.SchemaName, true, "Item");

                schema.AddElement("Key", "string");
                schema.AddElement("Value", "string");

                return schema;
            }
        }

        #endregion
        #region Public Schema

        /// <summary>
        /// Called through the XmlSchemaProvider attribute for each closed generic type; registers
        /// the dictionary schema and returns its type.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schemaInfo = WBDictionary<K, V>.Schema;
            schemaSet.Add(schemaInfo.Schema);
            return schemaInfo.Type;
        }

        #endregion
    }
}
