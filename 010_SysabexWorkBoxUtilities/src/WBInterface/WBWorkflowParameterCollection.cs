using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
	///<summary>
	///Collection of WBWorkflowParameter instances.
	///<para>Is used in all WBInterface web services as parameter of requests and responses or as property of 
	///class serialized and transfered by web services.</para>
	///</summary>
	[XmlSchemaProvider("GetWBSchema")]
	public sealed class WBWorkflowParameterCollection : WBInterfaceCollectionBase<WBWorkflowParameter>
	{
		///<summary>
		/// Returns the WBWorkflowParameter with the specified InternalName.
		///</summary>
		public WBWorkflowParameter this[string internalName]
		{
			get
			{
				foreach(WBWorkflowParameter param in this)
				{
					// Matches InternalName first across all items, then falls back to Title, so an
					// exact internal name always wins over a title.
					if(param.InternalName == internalName)
						return param;
				}
				foreach(WBWorkflowParameter param in this)
				{
					if(param.Title == internalName)
						return param;
				}
				// Returns null rather than throwing when neither name matches.
				return null;
			}
		}

		/// <summary>
		/// Orders the workflow parameters
		/// <para>by their index.</para>
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
		internal void SortParameters() 
		{
			// Orders by Index, which defaults to -1, so parameters with no index set come first.
			this.Sort(new WBWorkflowParameterComparer());
		}

		/// <summary>
		/// Initializes default values.
		/// </summary>
		protected override void _initializeDefaults()
		{		}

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
			_initializeDefaults();

			if (!reader.IsEmptyElement)
			{
				// Used to recognise the collection's own end tag and stop reading there.
				string thisElementName			= reader.Name.ToLowerInvariant();
				string elementName				= string.Empty;
				string xmlText					= string.Empty;
				XmlSerializer ser				= null;
				
				try 
				{
					if (reader.HasAttributes)
					{
						try 
						{
							Version = reader.GetAttribute("Version");
						}
						catch{}
					}

					while (reader.Read())
					{
						if (!reader.IsEmptyElement)
						{
							elementName = reader.Name.ToLowerInvariant();
							switch (reader.NodeType)
							{
								case XmlNodeType.Element:
									
									switch (elementName)
									{
										// Each item wrapper written by WriteXml is stepped into,
										// and the inner element is deserialized as one parameter.
										case "wbworkflowparametercollectionelement":
											reader.Read();
											// An empty item element adds nothing, so item count
											// can be lower than the wrapper count.
											if (!reader.IsEmptyElement)
											{
												ser				= new XmlSerializer(typeof(WBWorkflowParameter), WBVariables.WBInterfaceNamespace);
												this.Add((WBWorkflowParameter)ser.Deserialize(reader));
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
					// The reader is closed after its outer XML is captured, so a bad item aborts
					// the whole collection.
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
			
			foreach(WBWorkflowParameter param in this)
			{
				// The wrapper name is the schema's collection element name, SchemaName plus
				// "Element"; renaming one requires renaming the other.
				writer.WriteStartElement("WBWorkflowParameterCollectionElement");
				XmlSerializer ser		= new XmlSerializer(typeof(WBWorkflowParameter), WBVariables.WBInterfaceNamespace);
				ser.Serialize(writer, param);
				writer.WriteEndElement();
			}
		}
		#endregion

		#region Schema

		internal static string SchemaName
		{
			get 
			{
				return "WBWorkflowParameterCollection";
			}
		}
		internal static WBSchema Schema
		{
			get
			{
				WBSchema schema = new WBSchema(SchemaName, true);
				schema.Include(WBWorkflowParameter.Schema);
				schema.AddElement(WBWorkflowParameter.SchemaName);
				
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
		
		#region Serialization support classes

		/// <summary>
		/// WBWorkflowParameter comparer.
		/// </summary>
		internal class WBWorkflowParameterComparer : IComparer<WBWorkflowParameter>
		{
			public int Compare(WBWorkflowParameter x, WBWorkflowParameter y) 
			{ 
				// Comparison on Index only; parameters with equal Index keep no guaranteed order.
				return x.Index.CompareTo(y.Index); 
			}
		}

		#endregion
	}
}
