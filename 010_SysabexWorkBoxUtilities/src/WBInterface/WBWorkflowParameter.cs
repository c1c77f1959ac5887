using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
	///<summary>
	///Represents a workflow parameter as it is used in WBProcessData.
	///<para>Each parameter posted to workflow with StartRequest or UpdateRequest is instance of this class.</para>
	///</summary>
	[XmlSchemaProvider("GetWBSchema")]
	public sealed class WBWorkflowParameter : WBInterfaceBase
	{
		#region Private members

		int _lcid;
		string _internalName;
		string _title;
		string _description;
		WBVariableType _type;
		string _value;
		internal int Index = -1;

		WBDictionary<string, string> _properties = new WBDictionary<string, string>();
		#endregion

		#region Constructors

		///<summary>
		/// Initializes a new instance of the WBWorkflowParameter class.
		///</summary>
		public WBWorkflowParameter()
		{
			// Repeats the field initializer; ReadXml still replaces the dictionary through
			// _initializeDefaults.
			_properties = new WBDictionary<string, string>();
		}
		#endregion

		#region Public properties

		/// <summary>
		/// LCID of language of parameter values.
		/// <para>Set if value of is culture dependent.</para>
		/// <para>Is always used in WBInterface web services.</para>
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
		internal int LCID 
		{
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			get 
			{
				return _lcid;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			set
			{
				_lcid = value;
			}
		}

		/// <summary>
		/// Parameter InternalName.
		/// </summary>
		public string InternalName
		{
			get
			{
				return _internalName;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set 
			{
				_internalName = value;
			}
		}

		/// <summary>
		/// Parameter Title.
		/// </summary>
		public string Title
		{
			get
			{
				return _title;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set
			{
				_title = value;
			}
		}

		/// <summary>
		/// Parameter Description.
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set 
			{
				_description = value;
			}
		}

		/// <summary>
		/// Parameter Type.
		/// </summary>
		public WBVariableType Type
		{
			get
			{
				return _type;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set 
			{
				_type = value;
			}
		}
		
		/// <summary>
		/// Parameter value.
		/// <para>Value is always serialized into string, internal string representation is available in ValueString property.</para>
		/// </summary>
		public object Value
		{
			get
			{
				object result = null;
				try 
				{
					// A value that fails to parse for Type under the LCID culture is returned as
					// null instead of throwing, so null here can mean either an unparsable or an
					// absent value.
					result = WBVariableTypeHelper.Parse(Type, _value, _valueCulture()); 
				}
				catch(Exception) 
				{
					result = null;
				}
				return result;
			}
			set
			{
				// Type must be set before Value, because the conversion depends on it; setting
				// Value first formats it as the default type Object.
				_value = WBVariableTypeHelper.ToString(Type, value, _valueCulture());
			}
		}

		private CultureInfo _valueCulture()
		{
			// LCID zero means no culture was given; the invariant culture is used then.
			return _lcid == 0 ? CultureInfo.InvariantCulture : new CultureInfo(_lcid);
		}

		/// <summary>
		/// Internal string representation of the value.
		/// </summary>
		internal string ValueString
		{
			get
			{
				return _value;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			set 
			{
				_value = value;
			}
		}
		
		/// <summary>
		/// Parameter properties (in WBInterface WBDictionary representation).
		/// </summary>
		public WBDictionary<string,string> Properties 
		{
			get 
			{
				return _properties;
			}
			[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
			internal set 
			{
				_properties = value;
			}
		}

		#endregion

		/// <summary>
		/// Initializes default values.
		/// </summary>
		protected override void _initializeDefaults()
		{
			_description	= string.Empty;
			_internalName	= string.Empty;
			_lcid			= 0;
			_properties		= new WBDictionary<string,string>();
			_title			= string.Empty;
			// Object makes Value round-trip as plain text until a Type element is read.
			_type			= WBVariableType.Object;
			_value			= string.Empty;
		}

		#region XML serialization

		/// <summary>
		/// Is used by XML serializer.
		/// </summary>
		/// <returns></returns>
		public override XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Is used by XML serializer.
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadXml(XmlReader reader)
		{
			// Resets every field first, so elements missing from the XML keep these defaults
			// rather than values from an earlier read.
			_initializeDefaults();

			if (!reader.IsEmptyElement)
			{
				// The end tag of this element is matched against the current start tag's name, so
				// nested elements with another name are never taken as the end.
				string thisElementName			= reader.Name.ToLowerInvariant();
				string elementName				= string.Empty;
				string xmlText					= string.Empty;
				
				try 
				{
					if (reader.HasAttributes)
					{
						try 
						{
							// A Version attribute that cannot be read is ignored and parsing goes
							// on.
							Version = reader.GetAttribute("Version");
						}
						catch{}
					}
					while (reader.Read())
					{
						// Empty elements are skipped, so an empty Value or Title element leaves
						// the default empty string.
						if (!reader.IsEmptyElement)
						{
							elementName = reader.Name.ToLowerInvariant();
							switch (reader.NodeType)
							{
								case XmlNodeType.Element:
									
									switch (elementName)
									{
										case "lcid":
											// Throws on non-numeric text, which is rethrown below
											// as WBXmlDeserializationException.
											_lcid			= Convert.ToInt32(reader.ReadString());
											break;
										case "internalname":
											_internalName	= reader.ReadString();
											break;
										case "title":
											_title			= reader.ReadString();
											break;
										case "description":
											_description	= reader.ReadString();
											break;
										case "type":
											// Names are case-sensitive here and must match the
											// enum as written by WriteXml, for example "Int".
											_type			= (WBVariableType)Enum.Parse(typeof(WBVariableType), reader.ReadString());
											break;
										case "value":
											_value			= reader.ReadString();
											break;
										case "properties":
											// Steps past the Properties wrapper so the serializer
											// starts on the inner dictionary element.
											reader.Read();
											if (!reader.IsEmptyElement)
											{
												XmlSerializer ser		= new XmlSerializer(_properties.GetType(), WBVariables.WBInterfaceNamespace);
												_properties				= (WBDictionary<string, string>)ser.Deserialize(reader);
											}
											break;
									}
									break;
								case XmlNodeType.EndElement:
									if (elementName == thisElementName)
									{
										return;
									}
									break;
							}
						}
					}
				}
				catch(Exception exception)
				{
					// Captures the XML of the node the reader stopped on for the exception, then
					// closes the reader, so the caller cannot go on reading this stream.
					xmlText = reader.ReadOuterXml();
					reader.Close();
					throw new WBXmlDeserializationException(ParseExceptionString, exception, xmlText);
				}
			}
		}

		/// <summary>
		/// Is used by XML serializer.
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Version", WBVariables.Version);
			// Writes the raw stored text, so Value stays as formatted under its LCID; readers need
			// the LCID to parse it back.
			writer.WriteElementString("LCID", _lcid.ToString());
			writer.WriteElementString("InternalName", _internalName);
			writer.WriteElementString("Title", _title);
			writer.WriteElementString("Description", _description);
			writer.WriteElementString("Type", _type.ToString());
			writer.WriteElementString("Value", _value);
			// The wrapper element around the dictionary matches the one ReadXml steps over.
			writer.WriteStartElement("Properties", WBVariables.WBInterfaceNamespace);
			XmlSerializer ser		= new XmlSerializer(_properties.GetType(), WBVariables.WBInterfaceNamespace);
			ser.Serialize(writer, _properties);
			writer.WriteEndElement();
		}
		#endregion
		
		#region Schema

		internal static string SchemaName
		{
			get 
			{
				return "WBWorkflowParameter";
			}
		}
		internal static WBSchema Schema
		{
			get
			{
				WBSchema schema = new WBSchema(SchemaName, false);
				schema.AddElement("LCID", "string");
				schema.AddElement("InternalName", "string");
				schema.AddElement("Title", "string");
				schema.AddElement("Description", "string");
				schema.AddElement("Type", "string");
				schema.AddElement("Value", "string");
				// The dictionary schema is included so the Properties collection type resolves
				// within the same set.
				schema.Include(WBDictionary<string,string>.Schema);
				schema.AddCollection("Properties", WBDictionary<string,string>.SchemaName);
				return schema;
			}
		}

		///<summary>
		///Returns XmlSchemaComplexType for this type.
		///</summary>
		public static XmlSchemaComplexType GetWBSchema(XmlSchemaSet schemaSet) 
		{
			WBSchema sw = Schema;
			schemaSet.Add(sw.Schema);
			return sw.Type;
		}
		#endregion
	}
}
