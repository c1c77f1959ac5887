namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides information about a workflow enabled list on a SharePoint 2007/2010 site.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
	public class WBListInfo : IXmlSerializable
    {
        private String _listName;
        private Guid _listID;
        private String _listUrl;
        private String _listDefaultViewUrl;

        private WBListInfoWorkflowCollection _listWBWorkflows;

        public WBListInfo()
        {
            // Starts with an empty collection so WriteXml can always take its runtime type.
            this._listWBWorkflows = new WBListInfoWorkflowCollection();
        }

        /// <summary>
        /// The name of the list.
        /// </summary>
        public String ListName
        {
            get { return _listName; }
			[Obfuscation(Exclude=true, ApplyToMembers=false)]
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
        /// A collection of workflows that can be started based on WorkBox.WorkflowAssociations
        /// elements in the section WorkBox of the SharePoint feature definition.
        /// </summary>
        public WBListInfoWorkflowCollection ListWBWorkflows
        {
            get { return this._listWBWorkflows; }
			[Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set { this._listWBWorkflows = value; }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads fields in the same fixed order WriteXml writes them; any missing or reordered
            // element makes ReadElementString throw.
            reader.ReadStartElement();

            _listName = reader.ReadElementString("ListName");
            // Throws on empty or malformed ListID text, with no fallback value.
            _listID = new Guid(reader.ReadElementString("ListID"));
            _listUrl = reader.ReadElementString("ListUrl");
            _listDefaultViewUrl = reader.ReadElementString("ListDefaultViewUrl");

            // The ListWBWorkflows wrapper must be opened before and closed after the collection so
            // the outer end tag lines up.
            reader.ReadStartElement("ListWBWorkflows");
            XmlSerializer wfs = new XmlSerializer(this._listWBWorkflows.GetType());
            this._listWBWorkflows = (WBListInfoWorkflowCollection)wfs.Deserialize(reader);
            reader.ReadEndElement(); //_listWBWorkflows
            
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("ListName", this._listName);
            writer.WriteElementString("ListID", this._listID.ToString());
            writer.WriteElementString("ListUrl", this._listUrl);
            writer.WriteElementString("ListDefaultViewUrl", this._listDefaultViewUrl);

            // The tempuri namespace on the wrapper is ignored when reading, because
            // ReadStartElement matches by local name.
            writer.WriteStartElement("ListWBWorkflows", "http://tempuri.org/");
            XmlSerializer wfs = new XmlSerializer(this._listWBWorkflows.GetType());
            wfs.Serialize((System.Xml.XmlWriter)writer, this._listWBWorkflows);
            writer.WriteEndElement();
        }

        #endregion
    }
}
