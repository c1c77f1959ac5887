/*
 * Builds an XML schema in the WBInterface namespace for one serializable type, so that the
 * GetWBSchema methods can hand it to an XmlSchemaSet. The constructor creates a nillable root
 * element named after the type, whose complex type is the name plus "_Type" and carries a Version
 * string attribute. AddElement and AddCollection then append children to the current sequence.
 * Include links the schemas of nested types so that their "_Type" names resolve. For a collection,
 * the constructor first redirects that sequence into a repeated item type, so the order is:
 * construct, then Include and add children.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace Sysabex.WorkBox.Utilities
{
	internal class WBSchema
	{
		private const string _typeSfx				= "_Type";
		private const string _elementSfx			= "Element";

		/// <summary>
		/// The sequence that AddElement and AddCollection append to. For a collection it is the
		/// item type's sequence rather than the root type's.
		/// </summary>
		private XmlSchema _schema;
		private XmlSchemaSequence _sequence;
		private string			_typeName;

		public XmlSchema Schema
		{
			get
			{
				return _schema;
			}
		}

		/// <summary>
		/// An empty suffix makes collection items use the default "Element" suffix.
		/// </summary>
		public WBSchema(string rootName, bool isCollection)
			: this(rootName, isCollection, string.Empty)
		{			
		}

		public WBSchema(string rootName, bool isCollection, string collectionElementSufix)
		{
			_typeName										= _getTypeName(rootName);
			_schema											= new XmlSchema();
			_schema.TargetNamespace							= WBVariables.WBInterfaceNamespace;
			_schema.ElementFormDefault						= XmlSchemaForm.Qualified;

			XmlSchemaElement rootElement					= new XmlSchemaElement();
			rootElement.Name								= rootName;
			rootElement.SchemaTypeName						= new XmlQualifiedName(_typeName, WBVariables.WBInterfaceNamespace);
			rootElement.IsNillable							= true;
			_schema.Items.Add(rootElement);

			XmlSchemaComplexType complexType				= new XmlSchemaComplexType();
			complexType.Name								= _typeName;
			_schema.Items.Add(complexType);

			XmlSchemaSequence sequence						= new XmlSchemaSequence();
			complexType.Particle							= sequence;
			_sequence										= sequence;

			XmlSchemaAttribute version						= new XmlSchemaAttribute();
			version.Name									= "Version";
			version.SchemaTypeName							= new XmlQualifiedName("string", WBVariables.WBXml_xmlns);
			complexType.Attributes.Add(version);
			
			// For example, "WBWorkflowParameterCollection" gives an unbounded element
			// "WBWorkflowParameterCollectionElement" of type
			// "WBWorkflowParameterCollectionElement_Type". That is the wrapper element name the
			// collection's WriteXml emits.
			if (isCollection)
			{
				string collectionName						= _getElementName(rootName);
				if (!string.IsNullOrEmpty(collectionElementSufix))
				{
					collectionName							= rootName + collectionElementSufix;
				}
				string elementTypeName						= _getTypeName(collectionName);

				XmlSchemaElement collectionElement			= new XmlSchemaElement();
				collectionElement.Name						= collectionName;
				collectionElement.SchemaTypeName			= new XmlQualifiedName(elementTypeName, WBVariables.WBInterfaceNamespace);
				collectionElement.MaxOccursString			= "unbounded";
				_sequence.Items.Add(collectionElement);

				XmlSchemaComplexType elementComplexType		= new XmlSchemaComplexType();
				elementComplexType.Name						= elementTypeName;
				_schema.Items.Add(elementComplexType);

				XmlSchemaSequence elementSequence			= new XmlSchemaSequence();
				elementComplexType.Particle					= elementSequence;
				_sequence									= elementSequence;
			}
		}

		/// <summary>
		/// The schema object is referenced directly rather than by location. An include needs the
		/// same target namespace, which every WBSchema sets.
		/// </summary>
		public void Include(WBSchema wbSchema)
		{
			XmlSchemaInclude includedSchema					= new XmlSchemaInclude();
			includedSchema.Schema							= wbSchema.Schema;
			_schema.Includes.Add(includedSchema);
		}

		/// <summary>
		/// The type name is derived as elementName plus "_Type", e.g. "WBWorkflowParameter" becomes
		/// "WBWorkflowParameter_Type". That is the root type of a schema built for that name, so
		/// the matching schema must be included.
		/// </summary>
		public void AddElement(string elementName)
		{
			XmlSchemaElement element						= null;

			element											= new XmlSchemaElement();
			element.Name									= elementName;
			element.SchemaTypeName							= new XmlQualifiedName(_getTypeName(elementName), WBVariables.WBInterfaceNamespace);

			_sequence.Items.Add(element);
		}

		/// <summary>
		/// The type is taken from the XML Schema namespace, so "string" means xs:string.
		/// </summary>
		public void AddElement(string elementName, string elementType)
		{
			XmlSchemaElement element							= null;

			element												= new XmlSchemaElement();
			element.Name										= elementName;
			element.SchemaTypeName								= new XmlQualifiedName(elementType, WBVariables.WBXml_xmlns);
			
			_sequence.Items.Add(element);
		}

		/// <summary>
		/// The wrapper type is defined here and named from the owner type, e.g.
		/// "WBWorkflowParameter_Type_Properties_Type" for container "Properties". The single
		/// nillable item inside refers to collectionName plus "_Type", which an included schema
		/// must define.
		/// </summary>
		public void AddCollection(string collectionContainerName, string collectionName)
		{
			string typeName										= _getTypeName(collectionName);

			string elementType									= _getTypeName(_typeName + "_" + collectionContainerName);
			
			XmlSchemaElement element							= new XmlSchemaElement();
			element.Name										= collectionContainerName;
			element.SchemaTypeName								= new XmlQualifiedName(elementType, WBVariables.WBInterfaceNamespace);
			_sequence.Items.Add(element);

			XmlSchemaComplexType complexType					= new XmlSchemaComplexType();
			complexType.Name									= elementType;
			_schema.Items.Add(complexType);

			XmlSchemaSequence sequence							= new XmlSchemaSequence();

			complexType.Particle								= sequence;

			XmlSchemaElement collectionArray					= new XmlSchemaElement();
			collectionArray.Name								= collectionName;
			collectionArray.SchemaTypeName						= new XmlQualifiedName(typeName, WBVariables.WBInterfaceNamespace);
			collectionArray.IsNillable							= true;
			sequence.Items.Add(collectionArray);
		}
		
		/// <summary>
		/// SchemaTypes is filled only when the schema is compiled, for example inside an
		/// XmlSchemaSet. Before that, the lookup returns null and the casts pass it through.
		/// </summary>
		public XmlSchemaComplexType Type
		{
			get 
			{
				XmlSchemaType schemaType								= (XmlSchemaType)_schema.SchemaTypes[new XmlQualifiedName(_typeName, WBVariables.WBInterfaceNamespace)];

				return (XmlSchemaComplexType)schemaType;
			}
		}
		
		private string _getTypeName(string rootName)
		{
			return rootName + _typeSfx;
		}

		private string _getElementName(string rootName)
		{
			return rootName + _elementSfx;
		}
	}
}
