/*
 * Exposes a SOAP query web service that forwards each call, through reflection, to a search
 * QueryService type in an assembly loaded by its full name at run time. The static constructor
 * loads that assembly once and caches MethodInfo objects in static fields shared by every
 * instance, while each service object creates its own target instance. Every web method first
 * retries creating that instance if the assembly loaded but the instance is missing. It then
 * invokes the cached method and turns any failure into an empty string or a null DataSet instead
 * of an error reply.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;
using System.Reflection;
using System;
using Sysabex.Utilities.Licensing.ClientLicensing;
using Sysabex.SharePointColumnProtectorPro.Common;

namespace Sysabex.SharePointColumnProtectorPro.Business.MOSS {
	/// <summary>
	/// These namespace and SOAP action values form the contract clients bind to; changing them
	/// changes the WSDL and the messages the service accepts.
	/// </summary>
	[WebServiceAttribute(Namespace = "http://microsoft.com/webservices/OfficeServer/QueryService", Description = "Microsoft Office SharePoint Server 2007 Query Web Service")]
	[WebServiceBindingAttribute(ConformsTo = WsiProfiles.BasicProfile1_1)]
	public class QueryService : System.Web.Services.WebService {
		// BEGIN: System.Reflection Code
		private const string assemblyName = "Microsoft.Office.Server.Search, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
		private const string typeName = "Microsoft.Office.Server.Search.Query.QueryService";
		private const string methodGetPortalSearchInfo = "GetPortalSearchInfo";
		private const string methodGetSearchMetadata = "GetSearchMetadata";
		private const string methodQuery = "Query";
		private const string methodQueryEx = "QueryEx";
		private const string methodRecordClick = "RecordClick";
		private const string methodRegistration = "Registration";
		private const string methodStatus = "Status";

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

		private static SCPLogger logger = new SCPLogger("SCPQueryService");

		/// <summary>
		/// Set only after the assembly and type load and all seven method lookups run without
		/// throwing; instance code checks it before creating a target object.
		/// </summary>
		private static bool assemblyLoaded = false;
		private static Assembly assembly;
		private static MethodInfo methodInfoGetPortalSearchInfo;
		private static MethodInfo methodInfoGetSearchMetadata;
		private static MethodInfo methodInfoQuery;
		private static MethodInfo methodInfoQueryEx;
		private static MethodInfo methodInfoRecordClick;
		private static MethodInfo methodInfoRegistration;
		private static MethodInfo methodInfoStatus;

		static QueryService() {
			LoadAssembly();
		}
		/// <summary>
		/// Any exception leaves assemblyLoaded false and writes a log entry, including the null
		/// reference raised when assembly.GetType finds no such type. Nothing is rethrown, so
		/// static initialisation of the class still completes.
		/// </summary>
		private static void LoadAssembly() {
			try {
				assembly = Assembly.Load(QueryService.assemblyName);

				Type type = assembly.GetType(QueryService.typeName);

				methodInfoGetPortalSearchInfo = type.GetMethod(QueryService.methodGetPortalSearchInfo);
				methodInfoGetSearchMetadata = type.GetMethod(QueryService.methodGetSearchMetadata);
				methodInfoQuery = type.GetMethod(QueryService.methodQuery);
				methodInfoQueryEx = type.GetMethod(QueryService.methodQueryEx);
				methodInfoRecordClick = type.GetMethod(QueryService.methodRecordClick);
				methodInfoRegistration = type.GetMethod(QueryService.methodRegistration);
				methodInfoStatus = type.GetMethod(QueryService.methodStatus);

				assemblyLoaded = true;

			} catch {
				assemblyLoaded = false;
				logger.Medium("Could not load assembly '{0}'", assemblyName);
			}
		}
		// END: System.Reflection Code

		// BEGIN: WebSerivce Proxy Code
		#region WebServer Proxy Code

		private object permissionsConfigObject;
		/// <summary>
		/// True only while permissionsConfigObject holds a created target instance; each web method
		/// checks it before invoking anything.
		/// </summary>
		private bool isMOSSQueryServiceAvailable;

		/// <summary>
		/// Each service object builds its own target instance; the MethodInfo fields it later
		/// invokes are static and shared.
		/// </summary>
		public QueryService() {
			this.permissionsConfigObject = CreatePermissionsConfigObject();
		}

		/// <summary>
		/// Assigns the field and also returns it, so the constructor and the per-method retry store
		/// the same reference. Example: the assembly loaded but CreateInstance throws, so the field
		/// becomes null, availability becomes false and the caller gets null.
		/// </summary>
		private object CreatePermissionsConfigObject() {

			if ( !assemblyLoaded ) {
				isMOSSQueryServiceAvailable = false;
				return null;
			}

			try {
				permissionsConfigObject = assembly.CreateInstance(typeName);
			} catch {
				permissionsConfigObject = null;
			}

			if ( null == permissionsConfigObject ) {
				isMOSSQueryServiceAvailable = false;
				return null;
			}

			isMOSSQueryServiceAvailable = true;

			return permissionsConfigObject;
		}

		private bool IsSCPInstalled { get { return ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed; } }
		#endregion

		[WebMethod] [Obsolete("This method is obsolete, use GetSearchMetadata instead.")]
		public string GetPortalSearchInfo() {

			// Retries creation only when the assembly loaded; if it didn't, availability can never
			// become true and the method goes straight to the empty result.
			if ( assemblyLoaded && !this.isMOSSQueryServiceAvailable ) {
				this.permissionsConfigObject = CreatePermissionsConfigObject();
			}

			if ( !this.isMOSSQueryServiceAvailable ) {
				return string.Empty;
			}

			string result = string.Empty;

			try {
				// Invoke wraps errors thrown by the target in TargetInvocationException, and a
				// non-string result fails the cast; the catch maps all of these to an empty
				// string.
				result = (string) methodInfoGetPortalSearchInfo.Invoke(this.permissionsConfigObject, null);
			}
			catch {
				result = string.Empty;
			}
            
			return result;
		}

		[WebMethod]
		public DataSet GetSearchMetadata() {

			if ( assemblyLoaded && !this.isMOSSQueryServiceAvailable ) {
				this.permissionsConfigObject = CreatePermissionsConfigObject();
			}

			if ( !this.isMOSSQueryServiceAvailable ) {
				return null;
			}

			DataSet result = null;

			try {
				// A failed invoke or a result that is not a DataSet yields null, the same value
				// returned when the service is unavailable, so callers cannot tell the two apart.
				result = (DataSet) methodInfoGetSearchMetadata.Invoke(this.permissionsConfigObject, null);
			}
			catch {
				result = null;
			}

			return result;
		}

		[WebMethod]
		[SoapDocumentMethod(Action = "urn:Microsoft.Search/Query", RequestNamespace = "urn:Microsoft.Search", ResponseNamespace = "urn:Microsoft.Search")]
		public string Query(string queryXml) {

			if ( assemblyLoaded && !this.isMOSSQueryServiceAvailable ) {
				this.permissionsConfigObject = CreatePermissionsConfigObject();
			}

			if ( !this.isMOSSQueryServiceAvailable ) {
				return string.Empty;
			}

			string result = string.Empty;

			try {
				// queryXml is passed unchanged as the single argument of the target's Query
				// method.
				result = (string) methodInfoQuery.Invoke(this.permissionsConfigObject, new object[] { queryXml });
			}
			catch {
				result = string.Empty;
			}

			return result;
		}

		[WebMethod]
		public DataSet QueryEx(string queryXml) {

			if ( assemblyLoaded && !this.isMOSSQueryServiceAvailable ) {
				this.permissionsConfigObject = CreatePermissionsConfigObject();
			}

			if ( !this.isMOSSQueryServiceAvailable ) {
				return null;
			}

			DataSet result = null;

			try {
				// Same pattern as Query, but the result is cast to DataSet and any failure returns
				// null.
				result = (DataSet) methodInfoQueryEx.Invoke(this.permissionsConfigObject, new object[] { queryXml });
			}
			catch {
				result = null;
			}

			return result;
		}

		[WebMethod]
		[SoapDocumentMethod(Action = "urn:Microsoft.Search/Registration", RequestNamespace = "urn:Microsoft.Search", ResponseNamespace = "urn:Microsoft.Search")]
		public string Registration(string registrationXml) {

			if ( assemblyLoaded && !this.isMOSSQueryServiceAvailable ) {
				this.permissionsConfigObject = CreatePermissionsConfigObject();
			}

			if ( !this.isMOSSQueryServiceAvailable ) {
				return string.Empty;
			}

			string result = string.Empty;

			try {
				// registrationXml is forwarded as the only argument; any failure returns an empty
				// string.
				result = (string) methodInfoRegistration.Invoke(this.permissionsConfigObject, new object[] { registrationXml });
			}
			catch {
				result = string.Empty;
			}

			return result;
		}

		[WebMethod]
		[SoapDocumentMethod(Action="urn:Microsoft.Search/Status",RequestNamespace="urn:Microsoft.Search",ResponseNamespace="urn:Microsoft.Search")]
		public string Status() {

			if ( assemblyLoaded && !this.isMOSSQueryServiceAvailable ) {
				this.permissionsConfigObject = CreatePermissionsConfigObject();
			}

			if ( !this.isMOSSQueryServiceAvailable ) {
				return string.Empty;
			}

			string result = string.Empty;

			try {
				// The target's Status takes no arguments, so null is passed as the argument array.
				result = (string) methodInfoStatus.Invoke(this.permissionsConfigObject, null);
			}
			catch {
				result = string.Empty;
			}

			return result;
		}

	} // end: class
	// END: WebSerivce Proxy Code
}
