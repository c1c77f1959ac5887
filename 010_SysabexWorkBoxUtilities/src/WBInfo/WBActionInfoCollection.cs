namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides a collection of objects of class <c>WBActionInfo</c>.
    /// </summary>
    public class WBActionInfoCollection : List<WBActionInfo>, IXmlSerializable
    {
        /// <summary>
        /// Returns an WBActionInfo object associated with the provided action name or action title.
        /// </summary>
        /// <param name="name">The item to find. Maybe Name, action Title or short title of an action.</param>
        /// <returns>An WBActionInfo object.</returns>
        public WBActionInfo this[string name]
        {
            // Three passes, not one, so that a Name match always wins over an earlier item whose
            // Title or ShortTitle happens to match.
            get
            {
                // Surplus behaviour: we test Name, Title and ShortTitle against the given name
                // Only the Name is unique, the Title and ShortTitle may appear several times
                // (but the 1st hit is returned)

                foreach (WBActionInfo item in this)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                foreach (WBActionInfo item in this)
                {
                    if (item.Title == name)
                    {
                        return item;
                    }
                }
                foreach (WBActionInfo item in this)
                {
                    if (item.ShortTitle == name)
                    {
                        return item;
                    }
                }

                // Null when nothing matches; callers must check before use.
                return (null);
            }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // An empty collection writes no child elements, so the reader is left on the end tag;
            // returning here leaves that end tag unread for the caller.
            if (reader.Name != "WBActionInfoCollectionElement")
            {
                return;
            }

            while (reader.Name == "WBActionInfoCollectionElement")
            {
                reader.ReadStartElement("WBActionInfoCollectionElement");
                XmlSerializer item = new XmlSerializer(typeof(WBActionInfo));
                // A new serializer is built per element; each WBActionInfo reads its own wrapper
                // through IXmlSerializable.
                this.Add((WBActionInfo)item.Deserialize(reader));
                reader.ReadEndElement();
            }

            reader.ReadEndElement();

        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (WBActionInfo item in this)
            {
                writer.WriteStartElement("WBActionInfoCollectionElement");
                XmlSerializer itm = new XmlSerializer(typeof(WBActionInfo));
                itm.Serialize((System.Xml.XmlWriter)writer, item);
                writer.WriteEndElement();
            }
        }

        #endregion

    }
}
