namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

    /// <summary>
    /// Provides a collection of objects of class <c>WBActionParameter</c>.
    /// </summary>
    public class WBActionParameterCollection : List<WBActionParameter>, IXmlSerializable
    {

        /// <summary>
        /// Returns an WBActionParameter object associated with the provided parameter name or parameter title.
        /// </summary>
        /// <param name="internalName">THe name of the parameter. May be either the internal name (InternalName) or the Title.</param>
        /// <returns>An WBActionParameter object.</returns>
        public WBActionParameter this[string internalName]
        {
            // InternalName is checked across all items before any Title, so a unique name is never
            // shadowed by a matching title.
            get
            {
                // Surplus behaviour: test InternalName against the given internalName first
                // If not found, then test Title against the given internalName.

                // InternalName is the unique name of a parameter.
                // Title is not unique.

                foreach (WBActionParameter item in this)
                {
                    if (item.InternalName == internalName)
                    {
                        return item;
                    }
                }
                foreach (WBActionParameter item in this)
                {
                    if (item.Title == internalName)
                    {
                        return item;
                    }
                }

                return null;
            }
        }


        [Obfuscation(Exclude=true, ApplyToMembers=false)]
        internal void SortParameters()
        {
            // Orders by Index ascending; List.Sort is not stable, so parameters with equal Index
            // may swap places.
            this.Sort(new WBActionParameterComparer());
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();
            // Same empty-collection early return as the other collections; the collection end tag
            // is left for the caller.
            if (reader.Name != "WBActionParameterCollectionElement")
            {
                return;
            }

            while (reader.Name == "WBActionParameterCollectionElement")
            {
                reader.ReadStartElement("WBActionParameterCollectionElement");
                XmlSerializer item = new XmlSerializer(typeof(WBActionParameter));
                this.Add((WBActionParameter)item.Deserialize(reader));
                reader.ReadEndElement();
            }

            reader.ReadEndElement();

        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (WBActionParameter item in this)
            {
                writer.WriteStartElement("WBActionParameterCollectionElement");
                XmlSerializer itm = new XmlSerializer(typeof(WBActionParameter));
                itm.Serialize(writer, item);
                writer.WriteEndElement();
            }
        }

        #endregion


        internal class WBActionParameterComparer : IComparer<WBActionParameter>
        {
            #region IComparer<WBActionParameter> Members

            public int Compare(WBActionParameter x, WBActionParameter y)
            {
                // Throws NullReferenceException if either parameter is null.
                return x.Index.CompareTo(y.Index);
            }

            #endregion
        }
    }
}
