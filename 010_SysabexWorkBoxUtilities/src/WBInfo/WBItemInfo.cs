/*
 * Describes one list item: its list's name, ID and URLs, the item ID, the workflows that can still
 * be started, the running and completed workflow instances, and the fields the user may see or
 * edit. WriteXml writes the scalar values as elements and puts each of the five collections inside
 * a named wrapper element, handing the contents to the collection's own XmlSerializer; ReadXml
 * walks the same sequence in the same order. The constructor creates all five collections empty,
 * so an item that has never been read still serializes with empty blocks.
 */
namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides information about a workflow enabled list item on a SharePoint 2007/2010 site.
    /// </summary>
    public class WBItemInfo : IXmlSerializable
    {
        /// <summary>
        /// The list and item identity. All five values are written unconditionally, so a null name
        /// or URL is written as an empty element and read back as an empty string.
        /// </summary>
        private String _listName;
        private Guid _listID;
        private String _listUrl;
        private String _listDefaultViewUrl;
        private Int32 _itemID;

        /// <summary>
        /// Uses the same collection type as WBListInfo.ListWBWorkflows, so its entries describe
        /// workflows that can be started, not instances.
        /// </summary>
        private WBListInfoWorkflowCollection _toBeStartedWorkflows;
        private WBItemInfoWorkflowCollection _runningWBWorkflows;
        private WBItemInfoWorkflowCollection _completedWBWorkflows;

        /// <summary>
        /// Field lists for display and edit; WBFieldInfoCollection looks entries up by internal
        /// name first and by title second.
        /// </summary>
        private WBFieldInfoCollection _fieldsAllowedToDisplay;
        private WBFieldInfoCollection _fieldsAllowedToEdit;

        /// <summary>
        /// Each collection field must stay non-null, because both ReadXml and WriteXml call
        /// GetType() on it to build the serializer.
        /// </summary>
        public WBItemInfo()
        {
            this._toBeStartedWorkflows = new WBListInfoWorkflowCollection();

            this._runningWBWorkflows = new WBItemInfoWorkflowCollection();
            this._completedWBWorkflows = new WBItemInfoWorkflowCollection();

            this._fieldsAllowedToDisplay = new WBFieldInfoCollection();
            this._fieldsAllowedToEdit = new WBFieldInfoCollection();
        }


        /// <summary>
        /// The name of the list.
        /// </summary>
        public String ListName
        {
            get { return _listName; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listName = value; }
        }

        /// <summary>
        /// The ID of the list.
        /// </summary>
        public Guid ListID
        {
            get { return _listID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listID = value; }
        }

        /// <summary>
        /// The URL of the list root folder with a leading "/", not using delegation control.
        /// </summary>
        public String ListUrl
        {
            get { return _listUrl; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listUrl = value; }
        }

        /// <summary>
        /// The URL of the default view of the list with a leading "/", not using delegation control.
        /// </summary>
        public String ListDefaultViewUrl
        {
            get { return _listDefaultViewUrl; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _listDefaultViewUrl = value; }
        }

        /// <summary>
        /// The ID of the item.
        /// </summary>
        public Int32 ItemID
        {
            get { return _itemID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _itemID = value; }
        }

        /// <summary>
        /// A collection of workflows that can be started for the item based on WorkBox.WorkflowAssociations
        /// elements in the section WorkBox of the SharePoint feature definition.
        /// These workflow types have yet no workflow instance in the item.
        /// </summary>
        public WBListInfoWorkflowCollection ToBeStartedWorkflows
        {
            get { return _toBeStartedWorkflows; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _toBeStartedWorkflows = value; }
        }

        /// <summary>
        /// A collection of workflow instances that have not yet completed.
        /// </summary>
        public WBItemInfoWorkflowCollection RunningWBWorkflows
        {
            get { return _runningWBWorkflows; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _runningWBWorkflows = value; }
        }

        /// <summary>
        /// A collection of workflow instances that have already completed.
        /// </summary>
        public WBItemInfoWorkflowCollection CompletedWBWorkflows
        {
            get { return _completedWBWorkflows; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _completedWBWorkflows = value; }
        }

        /// <summary>
        /// A collection of fields that the current user may display.
        /// </summary>
        public WBFieldInfoCollection FieldsAllowedToDisplay
        {
            get { return this._fieldsAllowedToDisplay; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._fieldsAllowedToDisplay = value; }
        }

        /// <summary>
        /// A collection of fields that the current user may edit.
        /// </summary>
        public WBFieldInfoCollection FieldsAllowedToEdit
        {
            get { return this._fieldsAllowedToEdit; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._fieldsAllowedToEdit = value; }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();

            _listName = reader.ReadElementString("ListName");
            // new Guid and Int32.Parse throw on malformed text and abort the whole read; unlike
            // WorkflowInstanceId in WBActionInfo, there is no fallback value here.
            _listID = new Guid(reader.ReadElementString("ListID"));
            _listUrl = reader.ReadElementString("ListUrl");
            _listDefaultViewUrl = reader.ReadElementString("ListDefaultViewUrl");
            // The order ListName, ListID, ListUrl, ListDefaultViewUrl, ItemID must match WriteXml
            // exactly, because ReadElementString fails when the next element has another name.
            this._itemID = Int32.Parse(reader.ReadElementString("ItemID"));

            // Each collection sits in its own wrapper element. Inside it, the collection's
            // serializer reads the collection's root element, and ReadEndElement then closes the
            // wrapper.
            reader.ReadStartElement("ToBeStartedWorkflows");
            XmlSerializer toBeStartedWorkflows = new XmlSerializer(this._toBeStartedWorkflows.GetType());
            // The field receives a new instance, so any reference taken to the collection before
            // ReadXml keeps the old contents.
            this._toBeStartedWorkflows = (WBListInfoWorkflowCollection)toBeStartedWorkflows.Deserialize(reader);
            reader.ReadEndElement();
            
            reader.ReadStartElement("RunningWBWorkflows");
            XmlSerializer runningWBWorkflows = new XmlSerializer(this._runningWBWorkflows.GetType());
            this._runningWBWorkflows = (WBItemInfoWorkflowCollection)runningWBWorkflows.Deserialize(reader);
            reader.ReadEndElement();
            
            reader.ReadStartElement("CompletedWBWorkflows");
            XmlSerializer completedWBWorkflows = new XmlSerializer(this._completedWBWorkflows.GetType());
            this._completedWBWorkflows = (WBItemInfoWorkflowCollection)completedWBWorkflows.Deserialize(reader);
            reader.ReadEndElement();
            
            // The two field collections follow the three workflow collections; changing the order
            // of these blocks here but not in WriteXml makes ReadStartElement fail on the wrapper
            // name.
            reader.ReadStartElement("FieldsAllowedToDisplay");
            XmlSerializer fieldsAllowedToDisplay = new XmlSerializer(this._fieldsAllowedToDisplay.GetType());
            this._fieldsAllowedToDisplay = (WBFieldInfoCollection)fieldsAllowedToDisplay.Deserialize(reader);
            reader.ReadEndElement();
            
            reader.ReadStartElement("FieldsAllowedToEdit");
            XmlSerializer fieldsAllowedToEdit = new XmlSerializer(this._fieldsAllowedToEdit.GetType());
            this._fieldsAllowedToEdit = (WBFieldInfoCollection)fieldsAllowedToEdit.Deserialize(reader);
            reader.ReadEndElement();

            // Closes the element that encloses the whole item, which was opened at the top.
            reader.ReadEndElement();
        }

        /// <summary>
        /// The caller's XmlSerializer writes the enclosing element, so only the contents are
        /// written here, in the order ReadXml expects them.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("ListName", this._listName);
            // ListID is written in the default Guid format, which new Guid parses on reading.
            writer.WriteElementString("ListID", this._listID.ToString());
            writer.WriteElementString("ListUrl", this._listUrl);
            writer.WriteElementString("ListDefaultViewUrl", this._listDefaultViewUrl);
            writer.WriteElementString("ItemID", this._itemID.ToString());

            // The wrappers are written in a namespace without a prefix. The namespace is declared
            // as the default, so the qualified name stays plain and ReadStartElement with that
            // plain name still matches.
            writer.WriteStartElement("ToBeStartedWorkflows", "http://tempuri.org/");
            XmlSerializer toBeStartedWorkflows = new XmlSerializer(this._toBeStartedWorkflows.GetType());
            toBeStartedWorkflows.Serialize((System.Xml.XmlWriter)writer, this._toBeStartedWorkflows);
            writer.WriteEndElement();

            writer.WriteStartElement("RunningWBWorkflows", "http://tempuri.org/");
            XmlSerializer runningWBWorkflows = new XmlSerializer(this._runningWBWorkflows.GetType());
            runningWBWorkflows.Serialize((System.Xml.XmlWriter)writer, this._runningWBWorkflows);
            writer.WriteEndElement();

            writer.WriteStartElement("CompletedWBWorkflows", "http://tempuri.org/");
            XmlSerializer completedWBWorkflows = new XmlSerializer(this._completedWBWorkflows.GetType());
            completedWBWorkflows.Serialize((System.Xml.XmlWriter)writer, this._completedWBWorkflows);
            writer.WriteEndElement();

            writer.WriteStartElement("FieldsAllowedToDisplay", "http://tempuri.org/");
            XmlSerializer fieldsAllowedToDisplay = new XmlSerializer(this._fieldsAllowedToDisplay.GetType());
            fieldsAllowedToDisplay.Serialize((System.Xml.XmlWriter)writer, this._fieldsAllowedToDisplay);
            writer.WriteEndElement();

            // This is the last block; after it, the caller's serializer closes the enclosing
            // element that ReadXml ends with.
            writer.WriteStartElement("FieldsAllowedToEdit", "http://tempuri.org/");
            XmlSerializer fieldsAllowedToEdit = new XmlSerializer(this._fieldsAllowedToEdit.GetType());
            fieldsAllowedToEdit.Serialize((System.Xml.XmlWriter)writer, this._fieldsAllowedToEdit);
            writer.WriteEndElement();
        }

        #endregion
    }
}
