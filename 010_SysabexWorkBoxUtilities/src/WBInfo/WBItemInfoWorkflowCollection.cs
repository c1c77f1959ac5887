/*
 * Holds the workflow instances of an item and serializes each one through its own XmlSerializer,
 * wrapped in a WBItemInfoWorkflowCollectionElement element.
 */
namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides a collection of <c>WBItemInfoWorkflow</c> objects.
    /// </summary>
    public class WBItemInfoWorkflowCollection : List<WBItemInfoWorkflow>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // An empty collection is written as a self-closing element, which ReadStartElement has
            // already consumed whole, so returning here leaves no end tag open.
            if (reader.Name != "WBItemInfoWorkflowCollectionElement")
            {
                return;
            }

            // After the last item the reader stands on the collection's end tag, which the final
            // ReadEndElement consumes.
            while (reader.Name == "WBItemInfoWorkflowCollectionElement")
            {
                reader.ReadStartElement("WBItemInfoWorkflowCollectionElement");
                XmlSerializer item = new XmlSerializer(typeof(WBItemInfoWorkflow));
                this.Add((WBItemInfoWorkflow)item.Deserialize(reader));
                reader.ReadEndElement();
            }

            reader.ReadEndElement();

        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (WBItemInfoWorkflow item in this)
            {
                writer.WriteStartElement("WBItemInfoWorkflowCollectionElement");
                XmlSerializer itm = new XmlSerializer(typeof(WBItemInfoWorkflow));
                itm.Serialize((System.Xml.XmlWriter)writer, item);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
