/*
 * Holds one action parameter as raw text, together with the value type and culture needed to turn
 * that text into a typed value, and serializes it to XML by hand. The Value property converts in
 * both directions through WBVariableTypeHelper using the culture of LCID, while ValueString reads
 * and writes the raw text unchanged. ReadXml expects the elements in exactly the order WriteXml
 * produces them: LCID, InternalName, Title, Description, Type, Value, then a Properties block of
 * Key/Value pairs. Index gives the position used when the owning collection sorts its parameters.
 */
namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides information about a WorkBox action parameter.
    /// </summary>
    public class WBActionParameter : IXmlSerializable
    {
        int _lcid;
        string _internalName;
        string _title;
        string _description;
        WBVariableType _type;
        string _value;
        /// <summary>
        /// Free-form key/value settings; ReadXml adds to this dictionary rather than replacing it,
        /// and Dictionary.Add throws on a key that is already present.
        /// </summary>
        Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Sort key for WBActionParameterCollection.SortParameters, which orders by ascending
        /// Index; a parameter left at -1 sorts before any that were given a position from 0 up.
        /// </summary>
        internal int Index = -1;

        /// <summary>
        /// The LCID of the culture to be used with values.
        /// </summary>
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        internal int LCID
		{
			[Obfuscation(Exclude = true, ApplyToMembers = false)]
			get { return _lcid; }
			[Obfuscation(Exclude = true, ApplyToMembers = false)]
			set { _lcid = value; }
		}

        /// <summary>
        /// The WorkBox.Action.Parameter.ID element of the WorkBox.Action.Parameter element assigned to the action parameter.
        /// </summary>
        public String InternalName
        {
            get { return _internalName; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _internalName = value; }
        }

        /// <summary>
        /// The WorkBox.Action.Parameter.Title element of the WorkBox.Action.Parameter element assigned to the action parameter.
        /// </summary>
        public String Title
        {
            get { return _title; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _title = value; }
        }

        /// <summary>
        /// The WorkBox.Action.Parameter.Description element of the WorkBox.Action.Parameter element assigned to the action parameter.
        /// </summary>
        public String Description
        {
            get { return _description; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _description = value; }
        }

        /// <summary>
        /// The WorkBox.Action.Parameter.Type element of the WorkBox.Action.Parameter element assigned to the action parameter.
        /// </summary>
        public WBVariableType Type
        {
            get { return _type; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _type = value; }
        }

        /// <summary>
        /// The WorkBox.Action.Parameter.Value element of the WorkBox.Action.Parameter element assigned to the action parameter.
        /// </summary>
        public object Value
        {
            get
            {
                object retVal = null;
                // The text is converted with the culture of LCID, so the same text can give
                // different numbers or dates under different LCIDs. Any exception, whether from
                // building the culture or from parsing, is swallowed and becomes null, so a null
                // result does not tell an empty value from an unreadable one.
                try
                {
                    retVal = WBVariableTypeHelper.Parse(this.Type, _value, new CultureInfo(_lcid));
                }
                catch (Exception)
                {
                    retVal = null;
                }
                return retVal;
            }
            set
            {
                // Unlike the getter this has no catch, so a failing conversion or culture reaches
                // the caller and leaves _value as it was.
                _value = WBVariableTypeHelper.ToString(this.Type, value, new CultureInfo(_lcid));
            }
        }
        /// <summary>
        /// The raw stored text, which skips the type conversion done by Value.
        /// </summary>
        internal string ValueString
        {
            get
            {
                return _value;
            }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// The WorkBox.Action.Parameter.Properties element of the WorkBox.Action.Parameter element assigned to the action parameter.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return _properties; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _properties = value; }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The XmlSerializer that calls ReadXml positions the reader on the enclosing element,
            // so it is consumed here and closed at the end.
            reader.ReadStartElement();

            // Int32.Parse and Enum.Parse throw on text that is not a number or not a
            // WBVariableType name; WriteXml writes Type with ToString, which gives the name that
            // Enum.Parse reads back.
            this._lcid = Int32.Parse(reader.ReadElementString("LCID"));
            this._internalName = reader.ReadElementString("InternalName");
            this._title = reader.ReadElementString("Title");
            this._description = reader.ReadElementString("Description");
            this._type = (WBVariableType)Enum.Parse(typeof(WBVariableType), reader.ReadElementString("Type"));
            this._value = reader.ReadElementString("Value");

            // Enters Properties. When there were no Property children, WriteXml produced a
            // self-closing element, which this call consumes whole, so the block below is skipped
            // and nothing is left to close.
            reader.ReadStartElement();

            if (reader.Name == "Property")
            {
                bool contin = true;
                while (contin)
                {
                    if (reader.Name == "Property")
                    {
                        reader.ReadStartElement("Property");
                        string key = reader.ReadElementString("Key");
                        string value = reader.ReadElementString("Value");
                        this._properties.Add(key, value);
                        reader.ReadEndElement();
                    }
                    else
                    {
                        // The reader has reached the end tag of Properties after the last
                        // Property.
                        reader.ReadEndElement();
                        contin = false;
                    }
                }
            }

            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("LCID", this._lcid.ToString());
            writer.WriteElementString("InternalName", this._internalName);
            writer.WriteElementString("Title", this._title);
            writer.WriteElementString("Description", this._description);
            writer.WriteElementString("Type", this._type.ToString());
            writer.WriteElementString("Value", this._value);

            writer.WriteStartElement("Properties");
            foreach (KeyValuePair<string, string> item in this._properties)
            {
                writer.WriteStartElement("Property");
                writer.WriteElementString("Key", item.Key);
                writer.WriteElementString("Value", item.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion

    }
}
