/*
 * Holds a field's internal name and title, and writes them as InternalName and Title elements for
 * XmlSerializer; WBFieldInfoCollection serializes its items this way.
 */
namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    public class WBFieldInfo : IXmlSerializable
    {
        private String _internalName;
        private String _title;

        public String Internalname
        {
            get { return _internalName; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set { _internalName = value; }
        }

        public String Title
        {
            get { return _title; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set { _title = value; }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // XmlSerializer writes the enclosing element around WriteXml's output, so ReadXml must
            // consume both its start tag and its end tag.
            reader.ReadStartElement();
            _internalName = reader.ReadElementString("InternalName");
            _title = reader.ReadElementString("Title");
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("InternalName", this._internalName);
            writer.WriteElementString("Title", this._title);
        }

        #endregion
    }
}
