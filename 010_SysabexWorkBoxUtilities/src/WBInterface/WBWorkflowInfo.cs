/*
 * Carries the state of one running workflow: instance, base, association and list Guids, names and
 * URLs, an item number, a locale identifier, two state strings and a collection of actions. It
 * converts these to and from XML through IXmlSerializable. ReadXml resets everything, then matches
 * children by lower-cased name and parses Guids and integers, handing WorkflowActions to an
 * XmlSerializer for WBActionInfoCollection. WriteXml emits the same fields, and GetWBSchema
 * describes them to XmlSerializer.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sysabex.WorkBox.Utilities.WBInterface
{

#pragma warning disable CA1812

    [XmlSchemaProvider("GetWBSchema")]
    public sealed class WBWorkflowInfo : WBInterfaceBase
    {
        /// <summary>
        /// The actions collection exists from construction because WriteXml calls
        /// _workflowActions.GetType(), which would throw on a null field.
        /// </summary>
        public WBWorkflowInfo()
        {
            _workflowActions = new WBActionInfoCollection();
        }

        #region Properties

        /// <summary>
        /// Setters are internal, so code outside this assembly can read but not change these
        /// values.
        /// </summary>
        public Guid InstanceID { get { return _instanceID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _instanceID = value; } }
        public Guid BaseID { get { return _baseID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _baseID = value; } }
        public Guid AssociationID { get { return _associationID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _associationID = value; } }
        public string Name { get { return _name; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _name = value; } }
        public string ListName { get { return _listName; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _listName = value; } }
        public string ListUrl { get { return _listUrl; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _listUrl = value; } }
        public Guid ListID { get { return _listID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _listID = value; } }
        public string ListDefaultViewUrl { get { return _listDefaultViewUrl; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _listDefaultViewUrl = value; } }
        public int ItemID { get { return _itemID; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _itemID = value; } }
        public int LCID { get { return _lcid; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _lcid = value; } }
        public string State { get { return _state; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _state = value; } }
        public string InternalState { get { return _internalState; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _internalState = value; } }

        public WBActionInfoCollection WorkflowActions { get { return _workflowActions; } [Obfuscation(Exclude = true, ApplyToMembers = false)] internal set { _workflowActions = value; } }

        #endregion

        #region Variables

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

        private WBActionInfoCollection _workflowActions;

        #endregion

        #region Protected Methods

        /// <summary>
        /// ReadXml calls this before reading, so each missing or empty element leaves its field
        /// here: Guid.Empty, empty strings, ItemID 0, an empty action collection.
        /// </summary>
        protected override void _initializeDefaults()
        {
            _associationID          = Guid.Empty;
            _baseID                 = Guid.Empty;
            _instanceID             = Guid.Empty;
            _internalState          = string.Empty;
            _itemID                 = 0;
            // LCID defaults to the invariant culture's identifier, 127, rather than 0.
            _lcid                   = CultureInfo.InvariantCulture.LCID;
            _listDefaultViewUrl     = string.Empty;
            _listID                 = Guid.Empty;
            _listName               = string.Empty;
            _listUrl                = string.Empty;
            _name                   = string.Empty;
            _state                  = string.Empty;
            _workflowActions        = new WBActionInfoCollection();
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Null because the schema is supplied through GetWBSchema.
        /// </summary>
        public override XmlSchema GetSchema()
        {
            return null;
        }

        public override void ReadXml(XmlReader reader)
        {
            _initializeDefaults();

            // An empty outer element carries no fields, so every value stays at its default.
            if (!reader.IsEmptyElement)
            {
                // Lower-cased so the end-tag check below matches whatever the case of the outer
                // name.
                string endElement = reader.Name.ToLowerInvariant();

                try
                {
                    if (reader.HasAttributes)
                    {
                        // A failure while reading Version is ignored so it never aborts the read.
                        try { Version = reader.GetAttribute("Version"); }
                        catch { }
                    }

                    while (reader.Read())
                    {
                        // Empty children are skipped, so <State/> keeps State empty; end tags and
                        // text nodes still pass through.
                        if (!reader.IsEmptyElement)
                        {
                            // Lower-casing makes matching case-insensitive; the cases need not
                            // follow the order WriteXml uses.
                            string element = reader.Name.ToLowerInvariant();

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (element)
                                    {
                                        case "instanceid":
                                            // Each Guid field throws FormatException on malformed
                                            // text, ending the read through the outer catch.
                                            _instanceID = new Guid(reader.ReadString());
                                            break;
                                        case "baseid":
                                            _baseID = new Guid(reader.ReadString());
                                            break;
                                        case "associationid":
                                            _associationID = new Guid(reader.ReadString());
                                            break;
                                        case "name":
                                            _name = reader.ReadString();
                                            break;
                                        case "listname":
                                            _listName = reader.ReadString();
                                            break;
                                        case "listurl":
                                            _listUrl = reader.ReadString();
                                            break;
                                        case "listid":
                                            _listID = new Guid(reader.ReadString());
                                            break;
                                        case "state":
                                            _state = reader.ReadString();
                                            break;
                                        case "internalstate":
                                            _internalState = reader.ReadString();
                                            break;
                                        case "listdefaultviewurl":
                                            _listDefaultViewUrl = reader.ReadString();
                                            break;
                                        case "itemid":
                                            // Convert.ToInt32 throws on text that is not a number
                                            // or exceeds Int32, such as 2147483648, and the read
                                            // fails through the outer catch.
                                            _itemID = Convert.ToInt32(reader.ReadString());
                                            break;
                                        case "lcid":
                                            _lcid = Convert.ToInt32(reader.ReadString());
                                            break;
                                        case "workflowactions":
                                            // Steps from the WorkflowActions wrapper onto the
                                            // collection's own root element, which the serializer
                                            // consumes whole.
                                            reader.Read();
                                            // When the inner element is empty, the empty
                                            // collection from _initializeDefaults remains.
                                            if (!reader.IsEmptyElement)
                                            {
                                                var serializer = new XmlSerializer(_workflowActions.GetType(), "http://sysabex.com/wbinterface/");
                                                _workflowActions = (WBActionInfoCollection)serializer.Deserialize(reader);
                                            }
                                            break;
                                        // Unknown elements are entered, not skipped, so a nested
                                        // child with a known name would still set that field.
                                        default:
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // On the outer end tag the reader is moved one node further
                                    // before returning, so the caller resumes after this element.
                                    if (element == endElement)
                                    {
                                        reader.Read();
                                        return;
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Stores the current node's outer XML in the exception and closes the reader,
                    // so reading ends with the failure.
                    string buffer = reader.ReadOuterXml();
                    reader.Close();

                    throw new WBXmlDeserializationException(ParseExceptionString, ex, buffer);
                }
            }
        }

        /// <summary>
        /// Writes the content of the element XmlSerializer has already opened.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // Written first because an XmlWriter cannot add attributes once child elements have
            // started.
            writer.WriteAttributeString("Version", "2.3.0.1190");
            // Guid and int text written here is what new Guid and Convert.ToInt32 in ReadXml parse
            // back.
            writer.WriteElementString("InstanceID", _instanceID.ToString());
            writer.WriteElementString("BaseID", _baseID.ToString());
            writer.WriteElementString("AssociationID", _associationID.ToString());
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("ListName", _listName);
            writer.WriteElementString("ListUrl", _listUrl);
            writer.WriteElementString("ListID", _listID.ToString());
            writer.WriteElementString("ListDefaultViewUrl", _listDefaultViewUrl);
            writer.WriteElementString("ItemID", _itemID.ToString());
            writer.WriteElementString("LCID", _lcid.ToString());
            writer.WriteElementString("State", _state);
            writer.WriteElementString("InternalState", _internalState);

            // The actions sit inside a WorkflowActions wrapper in the interface namespace, with
            // the collection's own root element nested within it, the shape ReadXml unwraps.
            writer.WriteStartElement("WorkflowActions", "http://sysabex.com/wbinterface/");
            var serializer = new XmlSerializer(_workflowActions.GetType(), "http://sysabex.com/wbinterface/");
            serializer.Serialize(writer, _workflowActions);
            writer.WriteEndElement();
        }
        #endregion

        #region Schema

        internal static string SchemaName
        {
            get { return "WBWorkflowInfo"; }
        }

        internal static WBSchema Schema
        {
            get
            {
                // Built anew on every access; Guids and integers are declared as strings, so their
                // form is checked only when ReadXml parses them.
                WBSchema result = new WBSchema(SchemaName, false);

                result.AddElement("InstanceID", "string");
                result.AddElement("BaseID", "string");
                result.AddElement("AssociationID", "string");
                result.AddElement("Name", "string");
                result.AddElement("ListName", "string");
                result.AddElement("ListUrl", "string");
                result.AddElement("ListID", "string");
                result.AddElement("ListDefaultViewUrl", "string");
                result.AddElement("ItemID", "string");
                result.AddElement("LCID", "string");
                result.AddElement("State", "string");
                result.AddElement("InternalState", "string");

                // The action collection's schema is included before WorkflowActions refers to its
                // type by name.
                result.Include(WBActionInfoCollection.Schema);
                result.AddCollection("WorkflowActions", WBActionInfoCollection.SchemaName);

                return result;
            }
        }

        /// <summary>
        /// XmlSerializer calls this through the XmlSchemaProvider attribute, receives the schema in
        /// its set and uses the returned complex type for WBWorkflowInfo.
        /// </summary>
        public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet)
        {
            WBSchema schema = Schema;

            schemaSet.Add(schema.Schema);

            return schema.Type;
        }
        #endregion
    }

#pragma warning restore CA1812

}
