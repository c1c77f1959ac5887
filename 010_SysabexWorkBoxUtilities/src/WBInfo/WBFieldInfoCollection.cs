namespace Sysabex.WorkBox.Utilities.WBInfo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

	public class WBFieldInfoCollection : List<WBFieldInfo>, IXmlSerializable
	{
		public WBFieldInfo this[string name]
		{
			get
			{
				// Surplus behaviour: we test internal name and title against the given name
				// The internal name should be unique, the title may not

				foreach (WBFieldInfo item in this)
				{
					// Equals is called on the item, so an item whose Internalname or Title is null
					// throws here instead of being skipped.
					if (item.Internalname.Equals(name))
					{
						return item;
					}
				}
				foreach (WBFieldInfo item in this)
				{
					if (item.Title.Equals(name))
					{
						return item;
					}
				}

				return null;
			}
		}

		[Obfuscation(Exclude = true, ApplyToMembers = false)]
		internal void AddField(String internalName, String title, Boolean checkExistance)
		{
			// if parameter 'checkExistance' is true, then before adding a field we first check
			// if the field already exists in the collection.
			// Adding the same field over and over may consume a lot of time, so in many cases
			// when fields from different sources are added, the addition should be done
			// without checkint the existance (as the fields usually differ)

			if (checkExistance)
			{
				foreach (WBFieldInfo item in this)
				{
					// Only InternalName is compared; a field with the same name but a different
					// title is still treated as present.
					if (item.Internalname == internalName)
					{
						return;
					}
				}
			}

			WBFieldInfo field = new WBFieldInfo();
			field.Internalname = internalName;
			field.Title = title;
			this.Add(field);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return (null);
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			reader.ReadStartElement();
			// With no elements the method returns without consuming the collection end tag.
			if (reader.Name != "WBFieldInfoCollectionElement")
			{
				return;
			}

			while (reader.Name == "WBFieldInfoCollectionElement")
			{
				reader.ReadStartElement("WBFieldInfoCollectionElement");
				// Each element is wrapped in WBFieldInfoCollectionElement; WriteXml below must
				// keep the same wrapper name for reading to work.
				XmlSerializer item = new XmlSerializer(typeof(WBFieldInfo));
				this.Add((WBFieldInfo)item.Deserialize(reader));
				reader.ReadEndElement();
			}

			reader.ReadEndElement();

		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			foreach (WBFieldInfo item in this)
			{
				writer.WriteStartElement("WBFieldInfoCollectionElement");
				XmlSerializer itm = new XmlSerializer(typeof(WBFieldInfo));
				itm.Serialize(writer, item);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
