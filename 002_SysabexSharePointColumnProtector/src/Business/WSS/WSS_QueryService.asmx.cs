/*
 * Exposes a SOAP search query service that passes each call straight to a directly referenced
 * Microsoft.SharePoint.Search.Query.QueryService instance. The constructor creates that instance,
 * and each web method recreates it if the field is null before forwarding its argument and
 * returning the result unchanged. Nothing is caught, so exceptions from the underlying service
 * reach the ASMX runtime and become SOAP error replies, unlike the reflection-based query service,
 * which returns empty values.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using System;
using Sysabex.Utilities.Licensing.ClientLicensing;
using Sysabex.SharePointColumnProtectorPro.Common;

namespace Sysabex.SharePointColumnProtectorPro.Business.WSS
{
	/// <summary>
	/// The namespace and SOAP action values define the contract clients bind to, so changing them
	/// changes what existing callers must send.
	/// </summary>
	[WebServiceBindingAttribute(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[WebServiceAttribute(Namespace="http://microsoft.com/webservices/SharePoint/QueryService", Description = "Microsoft Windows SharePoint Server 3.0 Search Query Web Service")]
	public class QueryService : System.Web.Services.WebService
	{
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_BOOLEAN = "Boolean";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_DATETIME = "DateTime";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_DECIMAL = "Decimal";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_DOUBLE = "Double";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_INT32 = "Int32";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_INT64 = "Int64";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_OBJECT = "Object";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_SINGLE = "Single";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_STRING = "String";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_UINT32 = "UInt32";
		public const string STR_BPG_DOCUMENT_PROPERTY_TYPE_UINT64 = "UInt64";

		/// <summary>
		/// Each service object holds its own instance, created in the constructor.
		/// </summary>
		Microsoft.SharePoint.Search.Query.QueryService service;

		public QueryService() {
			service = new Microsoft.SharePoint.Search.Query.QueryService();
		}

		[WebMethod]
		[SoapDocumentMethod(Action = "urn:Microsoft.Search/Query", RequestNamespace = "urn:Microsoft.Search", ResponseNamespace = "urn:Microsoft.Search")]
		public string Query(string queryXml) {
			if (null == service) {
				service = new Microsoft.SharePoint.Search.Query.QueryService();
			}

			// queryXml goes to the service as given, and its XML reply is returned without
			// inspection.
			string resultXml = service.Query(queryXml);

			return resultXml;
		}

		[WebMethod]
		public DataSet QueryEx(string queryXml) {
			if (null == service) {
				service = new Microsoft.SharePoint.Search.Query.QueryService();
			}

			DataSet resultSet = service.QueryEx(queryXml);

			return resultSet;
		}

		[WebMethod]
		[SoapDocumentMethod(Action = "urn:Microsoft.Search/Registration", RequestNamespace = "urn:Microsoft.Search", ResponseNamespace = "urn:Microsoft.Search")]
		public string Registration(string registrationXml) {
			if (null == service) {
				service = new Microsoft.SharePoint.Search.Query.QueryService();
			}

			return service.Registration(registrationXml);
		}

		[WebMethod]
		[SoapDocumentMethod(Action = "urn:Microsoft.Search/Status", RequestNamespace = "urn:Microsoft.Search", ResponseNamespace = "urn:Microsoft.Search")]
		public string Status() {
			if (null == service) {
				service = new Microsoft.SharePoint.Search.Query.QueryService();
			}
			return service.Status();
		}
	}
}
