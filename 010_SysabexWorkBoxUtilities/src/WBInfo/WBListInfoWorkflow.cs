/*
 * Holds descriptions of workflows that can be attached to a list, and moves them to and from XML
 * by hand. WriteXml emits seven child elements in a fixed order, and ReadXml expects exactly that
 * order, so the two methods must change together. The collection wraps each item in a
 * WBListInfoWorkflowCollectionElement tag and hands the item to XmlSerializer, which in turn calls
 * the item's own ReadXml and WriteXml. Properties can only be set from inside this assembly, so
 * code elsewhere fills objects through ReadXml.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Sysabex.WorkBox.Utilities.WBInfo
{
    /// <summary>
    /// WBListInfoWorkflow class
    /// </summary>
    public class WBListInfoWorkflow : IXmlSerializable
    {

        /// <summary>
        /// WBListInfoWorkflow constructor
        /// </summary>
        public WBListInfoWorkflow() 
        {
        }

        /// <summary>
        /// Backing fields for the public properties. ReadXml assigns them directly and WriteXml
        /// reads them directly, without going through the internal setters.
        /// </summary>
        private Guid _baseID;
        private string _name;
        private string _description;
        private bool _associated;
        private bool _startOnCreate;
        private bool _startOnChange;
        private bool _allowManualStart;

        /// <summary>
        /// BaseID property
        /// </summary>
        public Guid BaseID
        {
            get { return _baseID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _baseID = value; }
        }

        /// <summary>
        /// Name property
        /// </summary>
        public string Name
        {
            get { return _name; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _name = value; }
        }

        /// <summary>
        /// Description property
        /// </summary>
        public string Description
        {
            get { return _description; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _description = value; }
        }

        /// <summary>
        /// Associated property
        /// </summary>
        public bool Associated
        {
            get { return _associated; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _associated = value; }
        }

        /// <summary>
        /// StartOnCreate property
        /// </summary>
        public bool StartOnCreate
        {
            get { return _startOnCreate; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _startOnCreate = value; }
        }

        /// <summary>
        /// StartOnChange property
        /// </summary>
        public bool StartOnChange
        {
            get { return _startOnChange; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _startOnChange = value; }
        }

        /// <summary>
        /// AllowManualStart property
        /// </summary>
        public bool AllowManualStart
        {
            get { return _allowManualStart; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _allowManualStart = value; }
        }

        /// <summary>
        /// GetSchema
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // IXmlSerializable lets GetSchema return null, and no schema is published for this
            // type.
            return null;
        }

        /// <summary>
        /// ReadXml
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // ReadStartElement consumes the wrapper element. Each ReadElementString then requires
            // the named element to come next, so a missing or reordered element throws
            // XmlException.
            reader.ReadStartElement();
            // The Guid constructor throws FormatException on text that is not a GUID.
            // Boolean.Parse below accepts True or False in any case, which matches what
            // bool.ToString writes.
            _baseID = new System.Guid(reader.ReadElementString("BaseID"));
            _name = reader.ReadElementString("Name");
            _description = reader.ReadElementString("Description");
            _associated = System.Boolean.Parse(reader.ReadElementString("Associated"));
            _startOnCreate = System.Boolean.Parse(reader.ReadElementString("StartOnCreate"));
            _startOnChange = System.Boolean.Parse(reader.ReadElementString("StartOnChange"));
            _allowManualStart = System.Boolean.Parse(reader.ReadElementString("AllowManualStart"));
            // Consumes the wrapper's closing tag, so the reader sits after this item, where the
            // collection looks for the next wrapper or its own end tag.
            reader.ReadEndElement();
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Only child elements are written here, because the serializer that calls WriteXml
            // writes the enclosing element. The order must match ReadXml element for element.
            writer.WriteElementString("BaseID", this._baseID.ToString());
            // A null Name or Description is written as an empty element and is read back as an
            // empty string, not null.
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("Description", _description);
            writer.WriteElementString("Associated", _associated.ToString());
            writer.WriteElementString("StartOnCreate", _startOnCreate.ToString());
            writer.WriteElementString("StartOnChange", _startOnChange.ToString());
            writer.WriteElementString("AllowManualStart", _allowManualStart.ToString());
        }
    }

    /// <summary>
    /// WBListInfoWorkflowCollection Class
    /// </summary>
    public class WBListInfoWorkflowCollection : List<WBListInfoWorkflow>, IXmlSerializable
    {

        /// <summary>       
        /// WBListInfoWorkflowCollection constructor
        /// </summary>
        public WBListInfoWorkflowCollection()
        {
        }

        /// <summary>
        /// Gets the item by its BaseID
        /// </summary>
        public WBListInfoWorkflow this[Guid baseID]
        {
            // Linear search that returns the first item with this BaseID, or null if none matches.
            // Any later items with the same BaseID are never returned.
            get
            {
                foreach (WBListInfoWorkflow item in this)
                {
                    if (item.BaseID == baseID)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the item by its name
        /// </summary>
        public WBListInfoWorkflow this[string name]
        {
            // Uses ordinal, case-sensitive equality: "Flow" does not match "flow". Returns null
            // when nothing matches, and a null name matches the first item whose Name is null.
            get
            {
                foreach (WBListInfoWorkflow item in this)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// GetSchema Method
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadXMl Method
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Steps into the collection element. If the next node is not a wrapper element, the
            // method returns here without reading anything more.
            reader.ReadStartElement();
            if (reader.Name != "WBListInfoWorkflowCollectionElement")
            {
                return;
            }
            // Each pass consumes one wrapper: its start tag, then the item element read through
            // XmlSerializer (which calls WBListInfoWorkflow.ReadXml), then its end tag.
            while (reader.Name == "WBListInfoWorkflowCollectionElement")
            {
                reader.ReadStartElement("WBListInfoWorkflowCollectionElement");
                XmlSerializer serializer = new XmlSerializer(typeof(WBListInfoWorkflow));
                this.Add((WBListInfoWorkflow)serializer.Deserialize(reader));
                reader.ReadEndElement();
            }
            // Consumes the collection's own end tag once no more wrapper elements follow.
            reader.ReadEndElement();
        }

        /// <summary>
        /// WriteXml Method
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Writes one wrapper per item, in list order. The serializer adds an inner element for
            // the item itself, which is why ReadXml unwraps two levels per entry.
            foreach (WBListInfoWorkflow item in this )
            {
                writer.WriteStartElement("WBListInfoWorkflowCollectionElement");
                XmlSerializer serializer = new XmlSerializer(typeof(WBListInfoWorkflow));
                serializer.Serialize(writer, item);
                writer.WriteEndElement();
            }
        }
    }
}
