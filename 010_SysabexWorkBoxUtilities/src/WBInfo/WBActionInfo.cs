namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides information about a WorkBox action.
    /// </summary>
    public class WBActionInfo : IXmlSerializable
    {
        private String _name;
        private String _title;
        private String _description;
        private String _formHeader;
        private String _formFooter;

        private WBActionParameterCollection _parameters;

        private Guid _workflowInstanceId = Guid.Empty;

        public WBActionInfo()
        {
            this._parameters = new WBActionParameterCollection();
        }


        /// <summary>
        /// The WorkBox.Action element of the site feature definition assigned to the action.
        /// </summary>
        public String Name
        {
            get { return _name; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _name = value; }
        }

        /// <summary>
        /// The Title element of the WorkBox.Action element assigned to the action.
        /// </summary>
        public String Title
        {
            get { return _title; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _title = value; }
        }

        /// <summary>
        /// The Description element of the WorkBox.Action element assigned to the action.
        /// </summary>
        public String Description
        {
            get { return _description; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _description = value; }
        }

        /// <summary>
        /// The GUID of the workflow instance in the item as assigned to the action. Only applicable for <c>WBItemInfo</c>, not for <c>WBListInfo</c>.
        /// </summary>
        public Guid WorkflowInstanceId
        {
            get { return _workflowInstanceId; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _workflowInstanceId = value; }
        }

        /// <summary>
        /// The WorkBox.Action.Form.Header element of the WorkBox.Action element assigned to the action.
        /// </summary>
        public String FormHeader
        {
            get { return _formHeader; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _formHeader = value; }
        }

        /// <summary>
        /// The WorkBox.Action.Form.Footer element of the WorkBox.Action element assigned to the action.
        /// </summary>
        public String FormFooter
        {
            get { return _formFooter; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _formFooter = value; }
        }

        /// <summary>
        /// Additional action parameters as assigned to the action.
        /// </summary>
        public WBActionParameterCollection Parameters
        {
            get { return _parameters; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _parameters = value; }
        }

        /// <summary>
        /// The short title of the action. This is the Title of the WorkBox.action without the 1st part preceeding the " : ".
        /// </summary>
        public String ShortTitle
        {
            get
            {
                try
                {
                    // Takes everything after the first colon, skipping the colon and the space
                    // after it; "Approve : Send" gives "Send". A title without a colon is
                    // returned whole.
                    int colon = Title.IndexOf(":");
                    return colon < 0 ? Title : Title.Substring(colon + 2);
                }
                catch
                {
                    // Reached when Title is null or ends right after its colon; callers get an
                    // empty string instead of an exception.
                    return String.Empty;
                }
            }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Elements are read in the exact order WriteXml emits them; ReadElementString fails if
            // a name is out of place.
            reader.ReadStartElement();

            _name = reader.ReadElementString("Name");
            _title = reader.ReadElementString("Title");
            _description = reader.ReadElementString("Description");

            try
            {
                // The Guid constructor throws on text it cannot parse, so an element with
                // malformed text reads back as Guid.Empty; the element itself must still be
                // present.
                this._workflowInstanceId = new Guid(reader.ReadElementString("WorkflowInstanceId"));
            }
            catch
            {
                this._workflowInstanceId = Guid.Empty;
            }

            _formHeader = reader.ReadElementString("FormHeader");
            _formFooter = reader.ReadElementString("FormFooter");

            // The wrapper holding the serialized collection must be read open and closed around
            // Deserialize so the reader ends up after the wrapper.
            reader.ReadStartElement("Parameters");
            XmlSerializer paramCollection = new XmlSerializer(this._parameters.GetType());
            this._parameters = (WBActionParameterCollection)paramCollection.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("Name", this._name);
            writer.WriteElementString("Title", this._title);
            writer.WriteElementString("Description", this._description);
            writer.WriteElementString("WorkflowInstanceId", this._workflowInstanceId.ToString());
            writer.WriteElementString("FormHeader", this._formHeader);
            writer.WriteElementString("FormFooter", this._formFooter);

            // Written in the tempuri namespace; the reader matches by local name only, so the
            // namespace does not affect reading back.
            writer.WriteStartElement("Parameters", "http://tempuri.org/");
            // The serializer is built from the runtime type of the current collection, so
            // _parameters must never be null here.
            XmlSerializer paramCollection = new XmlSerializer(this._parameters.GetType());
            paramCollection.Serialize((System.Xml.XmlWriter)writer, this._parameters);
            writer.WriteEndElement();
        }

        #endregion
    }
}
