#region Using Directives

using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
#endregion Using Directives

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// Describes a single workflow instance on an item. Its StartTime and EndTime are written and
    /// parsed with invariant-culture formatting so the text does not depend on the server's or the
    /// client's regional settings.
    /// </summary>
    [XmlSchemaProvider("GetWBSchema")]
    /// <summary>
    /// This class represents a simple object containing information about WorkBox workflow instance in the WorkBox Interface responses.
    /// To find out more details of this class, please read more about the GetItemPageInformation function in the WorkBox documentation.
    /// </summary>
    /// <remarks>
    /// This class uses the serializer and deserializer classes of the System.Xml.Serialization namespace.<br/>
    /// Since the XML Web service responses include information not defined in the WSDL, we cannot use the simple XSD.exe tool<br/>
    /// to generate the proxy classes.
    /// </remarks>
    public sealed class WBItemInfoWorkflow : WBInterfaceBase
    {
        /// <summary>
        /// Written as the Version attribute. A Version read from XML goes into the Version property
        /// instead.
        /// </summary>
        private const string InterfaceVersion = "2.3.0.1190";

        private Guid _instanceID;
        private Guid _baseID;
        private Guid _associationID;
        private string _name;
        private string _description;
        private string _state;
        private string _internalState;
        /// <summary>
        /// Null means no time was given, or the text could not be parsed.
        /// </summary>
        private DateTime? _startTime = null;
        private DateTime? _endTime = null;

        /// <summary>
        /// Gets or sets the instance ID of the workflow.
        /// </summary>
        public Guid InstanceID
        {
            get { return this._instanceID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._instanceID = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the workflow base.
        /// </summary>
        public Guid BaseID
        {
            get { return this._baseID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._baseID = value; }
        }

        /// <summary>
        /// Gets or sets the ID of the workflow base association.
        /// </summary>
        public Guid AssociationID
        {
            get { return this._associationID; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._associationID = value; }
        }

        /// <summary>
        /// Gets or sets the name of the workflow.
        /// </summary>
        public string Name
        {
            get { return this._name; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._name = value; }
        }

        /// <summary>
        /// Gets or sets the description of the workflow.
        /// </summary>
        public string Description
        {
            get { return this._description; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._description = value; }
        }

        /// <summary>
        /// Gets or sets the current state of the workflow.
        /// </summary>
        public string State
        {
            get { return this._state; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._state = value; }
        }

        /// <summary>
        /// Gets or sets the internal name of the current state of the workflow.
        /// </summary>
        public string InternalState
        {
            get { return this._internalState; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._internalState = value; }
        }

        /// <summary>
        /// Gets or sets the start time of the worklow (UTC time).
        /// </summary>
        /// <value>
        /// Gets or sets start time of the worklow (UTC time) in a <see cref="http://msdn2.microsoft.com/en-us/library/system.system.nullable.aspx">Nullable</see>
        /// object (supplied by the .NET Framework).
        /// <br/>
        /// If the deserialization does not work, this object follows the semantics explained in
        /// <see href="http://support.microsoft.com/kb/821939/">the MSDN KB article 821939</see>.
        /// </value>
        public DateTime? StartTime
        {
            get { return this._startTime; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._startTime = value;  }
        }

        /// <summary>
        /// Gets or sets the end time of the worklow (UTC time).
        /// </summary>
        /// <value>
        /// Gets or sets end time of the worklow (UTC time) in a <see cref="http://msdn2.microsoft.com/en-us/library/system.system.nullable.aspx">Nullable</see>
        /// object (supplied by the .NET Framework).
        /// <br/>
        /// If the deserialization does not work, this object follows the semantics explained in
        /// <see href="http://support.microsoft.com/kb/821939/">the MSDN KB article 821939</see>.
        /// </value>
        public DateTime? EndTime
        {
            get { return this._endTime; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { this._endTime = value; }
        }

        #region Abstract method delegations
        /// <summary>
        /// Implements <see cref="WBInterfaceBase._initializeDefaults"/>.
        /// </summary>
        protected override void _initializeDefaults()
        {
            // Called at the start of ReadXml so elements absent from the XML give empty strings,
            // Guid.Empty and null times, not values left over from a reused instance.
            this._associationID = Guid.Empty;
            this._baseID = Guid.Empty;
            this._description = string.Empty;
            this._endTime = null;
            this._instanceID = Guid.Empty;
            this._internalState = string.Empty;
            this._name = string.Empty;
            this._startTime = null;
            this._state = string.Empty;
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.GetSchema"/>.
        /// </summary>
        /// <returns>Returns <code>null</code>.</returns>
        public override XmlSchema GetSchema()
        {
            // Returns null because the schema is supplied by GetWBSchema through the
            // XmlSchemaProvider attribute.
            return null;
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.ReadXml"/>.
        /// </summary>
        /// <param name="reader">A <see cref="http://msdn2.microsoft.com/en-us/library/system.xml.xmlreader.aspx">XmlReader</see></param>
        public override void ReadXml(XmlReader reader)
        {
            // initialize the values to the default property values
            this._initializeDefaults();

            // A self-closing element has no end tag to stop the loop, so the defaults are returned
            // as they are.
            if (!reader.IsEmptyElement)
            {
                string ownElementName = reader.Name.ToLowerInvariant();
                string currentElement = string.Empty;
                try
                {
                    if (reader.HasAttributes)
                    {
                        // A missing or unreadable Version attribute is ignored so the rest of the
                        // workflow can still be read.
                        try { this.Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    // read the current node
                    while (reader.Read())
                    {
                        // Self-closing children such as <EndTime/> are skipped and keep their
                        // default values.
                        if (!reader.IsEmptyElement)
                        {
                            currentElement = reader.Name.ToLowerInvariant();
                            switch (reader.NodeType)
                            {
                                // get values from start elements
                                case XmlNodeType.Element:
                                    switch (currentElement)
                                    {
                                        case "instanceid":
                                            // Any GUID element with text that is not a GUID throws
                                            // here. The outer catch wraps the error and closes the
                                            // reader.
                                            this._instanceID = new Guid(reader.ReadString());
                                            break;
                                        case "baseid":
                                            this._baseID = new Guid(reader.ReadString());
                                            break;
                                        case "associationid":
                                            this._associationID = new Guid(reader.ReadString());
                                            break;
                                        case "name":
                                            this._name = reader.ReadString();
                                            break;
                                        case "description":
                                            this._description = reader.ReadString();
                                            break;
                                        case "state":
                                            this._state = reader.ReadString();
                                            break;
                                        case "internalstate":
                                            this._internalState = reader.ReadString();
                                            break;
                                        case "starttime":
                                            // A failed parse is ignored and leaves the time at
                                            // null. WriteXml writes "" for a null time, and ""
                                            // fails to parse here, so null comes back as null on
                                            // reading.
                                            try
                                            {
                                                // Parsing uses the invariant format info to match
                                                // WriteXml. The DateTime that results has Kind
                                                // Unspecified, because the text carries no time-zone
                                                // marker.
                                                this._startTime = DateTime.Parse(reader.ReadString(), this._dateTimeFormat);
                                            }
                                            catch { }
                                            break;
                                        case "endtime":
                                            try
                                            {
                                                this._endTime = DateTime.Parse(reader.ReadString(), this._dateTimeFormat);
                                            }
                                            catch { }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                // get out of the loop if the end node element is found
                                case XmlNodeType.EndElement:
                                    // Leaves only on this element's own closing tag, compared in
                                    // lower case. A child end tag such as </Name> does not stop
                                    // the loop.
                                    if (currentElement == ownElementName)
                                        return;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The rest of the current XML is saved in the exception before the reader is
                    // closed. Callers must not read from that reader afterwards.
                    string furtherInformation = reader.ReadOuterXml();
                    reader.Close();
                    throw new WBXmlDeserializationException(ParseExceptionString, ex, furtherInformation);
                }
            }
        }

        /// <summary>
        /// Implements <see cref="WBInterfaceBase.WriteXml"/>.
        /// </summary>
        /// <param name="writer">A <see cref="http://msdn2.microsoft.com/en-us/library/system.xml.xmlwriter.aspx">XmlWriter</see></param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Version", InterfaceVersion);
            // Guids are written in hyphenated form, which new Guid accepts in ReadXml.
            writer.WriteElementString("InstanceID", this._instanceID.ToString());
            writer.WriteElementString("BaseID", this._baseID.ToString());
            writer.WriteElementString("AssociationID", this._associationID.ToString());
            writer.WriteElementString("Name", this._name);
            writer.WriteElementString("Description", this._description);
            writer.WriteElementString("State", this._state);
            writer.WriteElementString("InternalState", this._internalState);
            string startTimeValue = string.Empty;
            // Uses the invariant culture's default "G" pattern, MM/dd/yyyy HH:mm:ss, so that
            // DateTime.Parse with the same format info reads it back. Fractions of a second and
            // the Kind of the value are not written.
            if (this._startTime != null) startTimeValue = ((DateTime)_startTime).ToString(this._dateTimeFormat);
            // An empty StartTime element stands for null. It is never left out, which keeps the
            // element list the same as the schema.
            writer.WriteElementString("StartTime", startTimeValue);
            string endTimeValue=string.Empty;
            if (this._endTime != null) endTimeValue=((DateTime)_endTime).ToString(this._dateTimeFormat);
            writer.WriteElementString("EndTime",endTimeValue);
        }
        #endregion Abstract method delegations

        #region Schema

        /// <summary>
        /// Internal: Name of schema
        /// </summary>
        internal static string SchemaName
        {
            get { return "WBItemInfoWorkflow"; }
        }

        /// <summary>
        /// Internal: Returns Schema for XmlSchemaProviderAttribute
        /// </summary>
        internal static WBSchema Schema
        {
            get
            {
                WBSchema schema = new WBSchema(WBItemInfoWorkflow.SchemaName, false);

                // Every member is declared as string, including the GUIDs and times, because all
                // of them travel as text formatted and parsed in this class.
                schema.AddElement("InstanceID", "string");
                schema.AddElement("BaseID", "string");
                schema.AddElement("AssociationID", "string");
                schema.AddElement("Name", "string");
                schema.AddElement("Description", "string");
                schema.AddElement("State", "string");
                schema.AddElement("InternalState", "string");
                schema.AddElement("StartTime", "string");
                schema.AddElement("EndTime", "string");

                return schema;
            }
        }

        /// <summary>
        /// Called by XmlSerializer when writing web service client proxy class.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schema = WBItemInfoWorkflow.Schema;

            schemaSet.Add(schema.Schema);
            return schema.Type;
        }
        #endregion Schema

        /// <summary>
        /// Always the invariant culture, so the date text does not depend on the culture of the
        /// thread running the code.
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
    }

}
