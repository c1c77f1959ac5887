/*
 * Reports whether the product's licensing check fails; the page overload returns the same result
 * as the parameterless one.
 */
using Microsoft.SharePoint.WebPartPages;

using Sysabex.SharePointColumnProtectorPro.Resources;
using Sysabex.Utilities.Licensing.ClientLicensing;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
	public static class Trial
	{
        public static bool Expired() {
            return !ClientLicensingTool.IsValid("SharePoint Column Protector Pro");
        } // end: Expired ( )

		public static bool Expired(System.Web.UI.Page page)
		{
			if ( Expired ( ) ) {
				return true;
			}

			return false;
		}
	}
}
