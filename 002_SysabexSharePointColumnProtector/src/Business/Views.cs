using System.Web.Services;
using Microsoft.SharePoint.SoapServer;
using Microsoft.SharePoint.SoapServer.SoapXml;

namespace Sysabex.SharePointColumnProtectorPro.Business {
	/// <summary>
	/// SCP WebServices
	/// </summary>
    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Views : Microsoft.SharePoint.SoapServer.Views {
        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <returns></returns>
		public SoapXmlElement GetView ( string listName, string viewName ) {
			// Has no WebMethod attribute and no new modifier, so it hides the base method without
			// being a declared web method of this class. The base member may still be exposed.
			SoapXmlElement result = base.GetView ( listName, viewName );

			return result;
		} // end: GetView ( )

        /// <summary>
        /// Get list of available views in that list
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <returns></returns>
		[WebMethod]
        new public SoapXmlElement GetViewCollection(string listName)
        {
			// Pure pass-through. The new modifier hides the base method so this class declares the
			// web method itself.
			SoapXmlElement result = base.GetViewCollection(listName);

			return result;
		} // end: GetViewCollection ( )

        /// <summary>
        /// Gets view table as HTML code
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <returns></returns>
		[WebMethod]
		new public SoapXmlElement GetViewHtml(string listName, string viewName)
		{
			// Pure pass-through, like GetViewCollection.
			SoapXmlElement result = base.GetViewHtml(listName, viewName);

			return result;
		} // end: GetViewHtml ( )
	} // end: class
} // end: namespace
