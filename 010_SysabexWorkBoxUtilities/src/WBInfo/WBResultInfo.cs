/*
 * Carries a success flag and a message, serialized as two child elements in a fixed order that
 * ReadXml and WriteXml must keep in step.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Sysabex.WorkBox.Utilities.WBInfo
{
    /// <summary>
    /// WBResultInfo class
    /// </summary>
    public class WBResultInfo : IXmlSerializable
    {

        /// <summary>
        /// WBResultInfo constructor
        /// </summary>
        public WBResultInfo()
        {
        }

        private bool _result;
        private string _message;

        /// <summary>
        /// Result property
        /// </summary>
        public bool Result
        {
            get { return _result; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _result = value; }
        }

        /// <summary>
        /// Message property
        /// </summary>
        public string Message
        {
            get { return _message; }
            [Obfuscation(Exclude = true, ApplyToMembers = false)]
            internal set { _message = value; }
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
            // Expects the wrapper element, then Result and then Message in that order.
            // Boolean.Parse throws on anything but True or False, ignoring case and surrounding
            // white space.
            reader.ReadStartElement();
            _result = System.Boolean.Parse(reader.ReadElementString("Result"));
            _message = reader.ReadElementString("Message");
            reader.ReadEndElement();
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Result", _result.ToString());
            // A null Message is written as an empty element and is read back as an empty string.
            writer.WriteElementString("Message", _message);
        }
    }
}
