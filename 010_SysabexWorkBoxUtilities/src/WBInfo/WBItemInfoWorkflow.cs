/*
 * Holds one workflow instance on a list item: three identifying GUIDs, name and description, a
 * localized and a non-localized state, and optional start and end times. WriteXml and ReadXml
 * exchange these as child elements in a fixed order. Both times are formatted and parsed through
 * the invariant culture's date format, so the text does not depend on the thread's culture. A
 * missing time is written as an empty element and comes back as null.
 */
namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides information about a running or completed workflow instance in a list item.
    /// </summary>
    public class WBItemInfoWorkflow : IXmlSerializable
    {
        private Guid _instanceID;
        private Guid _baseID;
        private Guid _associationID;

        private String _name;
        private String _description;
        private String _state;
        private String _internalState;

        /// <summary>
        /// Null stands for no time; such a time is written as an empty element.
        /// </summary>
        private DateTime? _startTime = null;
        private DateTime? _endTime = null;

        /// <summary>
        /// Despite its name this is a property, not a field. It always returns the invariant
        /// culture, and _dateTimeFormat below exposes that culture's date format for writing and
        /// parsing the times.
        /// </summary>
        private CultureInfo _culture
        {
            get
            {
                return CultureInfo.InvariantCulture;
            }
        }
        private DateTimeFormatInfo _dateTimeFormat
        {
            get
            {
                return this._culture.DateTimeFormat;
            }
        }

        /// <summary>
        /// The ID of the workflow instance.
        /// </summary>
        public Guid InstanceID
        {
            get { return _instanceID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _instanceID = value; }
        }

        /// <summary>
        /// The ID of the workflow.
        /// </summary>
        public Guid BaseID
        {
            get { return _baseID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _baseID = value; }
        }

        /// <summary>
        /// The ID or the action name.
        /// </summary>
        public Guid AssociationID
        {
            get { return _associationID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _associationID = value; }
        }

        /// <summary>
        /// The workflow name.
        /// </summary>
        public String Name
        {
            get { return _name; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _name = value; }
        }

        /// <summary>
        /// The workflow description.
        /// </summary>
        public String Description
        {
            get { return _description; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _description = value; }
        }

        /// <summary>
        /// The localized state description.
        /// </summary>
        public String State
        {
            get { return _state; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _state = value; }
        }

        /// <summary>
        /// The non-localized state description.
        /// </summary>
        public String InternalState
        {
            get { return _internalState; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _internalState = value; }
        }

        /// <summary>
        /// The workflow instance start time.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set { _startTime = value; }
        }

        /// <summary>
        /// The workflow instance end time.
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set { _endTime = value; }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Consumes the enclosing element written by the caller's XmlSerializer; its end tag is
            // consumed at the bottom.
            reader.ReadStartElement();
            // new Guid throws on malformed text, so a bad ID aborts the read instead of falling
            // back the way the two times do.
            _instanceID = new Guid(reader.ReadElementString("InstanceID"));
            _baseID = new Guid(reader.ReadElementString("BaseID"));
            _associationID = new Guid(reader.ReadElementString("AssociationID"));

            _name = reader.ReadElementString("Name");
            _description = reader.ReadElementString("Description");
            _state = reader.ReadElementString("State");
            _internalState = reader.ReadElementString("InternalState");

            // An empty StartTime element, written for a null time, makes DateTime.Parse throw a
            // FormatException, and the catch turns that into null; any other text that does not
            // parse becomes null the same way.
            try
            {
                this._startTime = DateTime.Parse(reader.ReadElementString("StartTime"), this._dateTimeFormat);
            }
            catch
            {
                this._startTime = null;
            }
            try
            {
                this._endTime = DateTime.Parse(reader.ReadElementString("EndTime"), this._dateTimeFormat);
            }
            catch
            {
                this._endTime = null;
            }

            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The elements are written here in the order ReadXml reads them, because
            // ReadElementString fails when the next element has another name.
            writer.WriteElementString("InstanceID", this._instanceID.ToString());
            writer.WriteElementString("BaseID", this._baseID.ToString());
            writer.WriteElementString("AssociationID", this._associationID.ToString());
            writer.WriteElementString("Name", this._name);
            writer.WriteElementString("Description", this._description);
            writer.WriteElementString("State", this._state);
            writer.WriteElementString("InternalState", this._internalState);

            string startTime = string.Empty;
            if (this._startTime.HasValue)
            {
                // DateTime.ToString with a DateTimeFormatInfo uses the general pattern, which is
                // month/day/year followed by hours, minutes and seconds in the invariant culture.
                // Fractions of a second and the DateTime kind are not part of the text, so ReadXml
                // cannot restore them.
                startTime = this._startTime.Value.ToString(this._dateTimeFormat);
            }
            writer.WriteElementString("StartTime", startTime);

            string endtime = string.Empty;
            if (this._endTime.HasValue)
            {
                endtime = this._endTime.Value.ToString(this._dateTimeFormat);
            }
            writer.WriteElementString("EndTime", endtime);
        }

        #endregion
    }
}
