namespace Sysabex.WorkBox.Utilities
{
	///<summary>
	///Various constants used by WBInterface
	///</summary>
	public static class WBVariables
	{
		/// <summary>
		/// Version of WBInterface
		/// </summary>
		public const string Version							= "2.3.0.1190";
		
		///<summary>
		///WBInterface namespace
		///</summary>
		public const string WBInterfaceNamespace			= "http://wbinterface.example/";
		
		/// <summary>
		/// WBInfo namespace
		/// </summary>
		public const string WBInfoNamespace					= "http://tempuri.org/";
		///<summary>
		///W3XML Schem Standard Namespace.
		///</summary>
		public const string WBXml_xmlns					= "http://www.w3.org/2001/XMLSchema";
	}
}
