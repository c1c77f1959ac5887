/*
 * An exception for failed XML reading that keeps, besides the message and inner exception, the raw
 * XML text that was being read. The document's ReadXml methods fill it from ReadOuterXml before
 * they throw.
 */
using System;

namespace Sysabex.WorkBox.Utilities
{
	[Serializable()]
	internal class WBXmlDeserializationException : Exception
	{
		#region Private membes

		private string _xmlResource;
		#endregion

		#region Public properties

		public string XmlResource
		{
			get { return _xmlResource; }
			private set { _xmlResource = value; }
		}
		#endregion
		#region Constructors

		public WBXmlDeserializationException() : base() { }
		public WBXmlDeserializationException(string message) : base(message) { }
		/// <summary>
		/// The text is stored as given; a null value stays null.
		/// </summary>
		public WBXmlDeserializationException(string message, string xmlResource) : base(message) 
		{
			_xmlResource		= xmlResource;
		}
		public WBXmlDeserializationException(string message, Exception innerException, string xmlResource)
			: base(message, innerException) 
		{
			_xmlResource		= xmlResource;
		}
		#endregion
	}
} 
