/*
 * Describes one workflow instance on a list item, together with the actions currently offered on
 * it, and converts it to and from XML. Twelve simple values are written as child elements in a
 * fixed order. The action collection is then nested inside a WorkflowActions element and handed to
 * XmlSerializer. ReadXml walks exactly the same sequence, so any new field must be added at the
 * same position in both methods.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;

namespace Sysabex.WorkBox.Utilities.WBInfo
{
    /// <summary>
    /// WBWorkflowInfo class
    /// </summary>
    public class WBWorkflowInfo : IXmlSerializable
    {
        /// <summary>
        /// WBWorkflowInfo constructor
        /// </summary>
        public WBWorkflowInfo()
        {
            // Both ReadXml and WriteXml call GetType on this collection, so it must exist before
            // either runs and must not be set to null through WorkflowActions.
            this._workflowActions = new WBActionInfoCollection();
        }

        private Guid _instanceID;
        private Guid _baseID;
        private Guid _associationID;
        private string _name;
        private string _listName;
        private string _listUrl;
        private Guid _listID;
        private string _listDefaultViewUrl;
        private int _itemID;
        private int _lcid;
        private string _state;
        private string _internalState;
        /// <summary>
        /// ReadXml replaces this with the newly deserialized instance rather than filling the
        /// existing one in place.
        /// </summary>
        private WBActionInfoCollection _workflowActions;

        /// <summary>
        /// InstanceID property
        /// </summary>
        public Guid InstanceID
        {
            get { return _instanceID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _instanceID = value; }
        }
        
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
        /// AssociationID property
        /// </summary>
        public Guid AssociationID
        {
            get { return _associationID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _associationID = value; }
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
        /// ListName property
        /// </summary>
        public string ListName
        {
            get { return _listName; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listName = value; }
        }

        /// <summary>
        /// ListUrl property
        /// </summary>
        public string ListUrl
        {
            get { return _listUrl; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listUrl = value; }
        }

        /// <summary>
        /// ListID property
        /// </summary>
        public Guid ListID
        {
            get { return _listID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listID = value; }
        }

        /// <summary>
        /// ListDefaultViewUrl property
        /// </summary>
        public string ListDefaultViewUrl
        {
            get { return _listDefaultViewUrl; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listDefaultViewUrl = value; }
        }

        /// <summary>
        /// ItemID property
        /// </summary>
        public int ItemID
        {
            get { return _itemID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _itemID = value; }
        }

        /// <summary>
        /// LCID property
        /// </summary>
        public int LCID
        {
            get { return _lcid; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _lcid = value; }
        }

        /// <summary>
        /// State property
        /// </summary>
        public string State
        {
            get { return _state; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _state = value; }
        }

        /// <summary>
        /// InternalState property
        /// </summary>
        public string InternalState
        {
            get { return _internalState; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _internalState = value; }
        }

        /// <summary>
        /// WorkflowActions property
        /// </summary>
        public WBActionInfoCollection WorkflowActions
        {
            get { return _workflowActions; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _workflowActions = value; }
        }

        /// <summary>
        /// GetSchema
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadXml
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Each ReadElementString requires the named element in turn, so a missing or reordered
            // element throws XmlException. Malformed GUID or integer text throws FormatException.
            reader.ReadStartElement();
            this._instanceID = new System.Guid(reader.ReadElementString("InstanceID"));
            this._baseID = new System.Guid(reader.ReadElementString("BaseID"));
            this._associationID = new System.Guid(reader.ReadElementString("AssociationID"));
            this._name = reader.ReadElementString("Name");
            this._listName = reader.ReadElementString("ListName");
            this._listUrl = reader.ReadElementString("ListUrl");
            this._listID = new System.Guid(reader.ReadElementString("ListID"));
            this._listDefaultViewUrl = reader.ReadElementString("ListDefaultViewUrl");
            this._itemID = Int32.Parse(reader.ReadElementString("ItemID"));
            this._lcid = Int32.Parse(reader.ReadElementString("LCID"));
            this._state = reader.ReadElementString("State");
            this._internalState = reader.ReadElementString("InternalState");
            // Steps inside the WorkflowActions wrapper, so the serializer starts on the collection
            // element written inside it.
            reader.ReadStartElement("WorkflowActions");
            XmlSerializer serializer = new XmlSerializer(this._workflowActions.GetType());
            this._workflowActions = (WBActionInfoCollection)serializer.Deserialize(reader);
            // The first call closes WorkflowActions; the second closes this object's wrapper
            // element.
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Only content is written here. The enclosing element comes from whoever serializes
            // this object.
            writer.WriteElementString("InstanceID", this._instanceID.ToString());
            writer.WriteElementString("BaseID", this._baseID.ToString());
            writer.WriteElementString("AssociationID", this._associationID.ToString());
            writer.WriteElementString("Name", this._name);
            writer.WriteElementString("ListName",this._listName);
            writer.WriteElementString("ListUrl", this._listUrl);
            writer.WriteElementString("ListID",this._listID.ToString());
            writer.WriteElementString("ListDefaultViewUrl", this._listDefaultViewUrl);
            writer.WriteElementString("ItemID", this._itemID.ToString());
            writer.WriteElementString("LCID", this._lcid.ToString());
            writer.WriteElementString("State", this._state);
            writer.WriteElementString("InternalState", this._internalState);
            // WorkflowActions is written with its own namespace declaration. ReadXml checks only
            // the element name, not the namespace.
            writer.WriteStartElement("WorkflowActions", "http://tempuri.org/");
            XmlSerializer serializer = new XmlSerializer(this._workflowActions.GetType());
            // XmlSerializer writes the collection's own element inside WorkflowActions, which
            // gives the two levels that ReadXml unwraps.
            serializer.Serialize(writer, this._workflowActions);
            writer.WriteEndElement();
        } 
    }
}
