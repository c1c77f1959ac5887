/*
 * Resolves resource strings from the Sysabex.Utilities.Licensing.LicenseManagement resource file,
 * in the locale of the central administration root web.
 */
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
    internal class LocalizationHelper
    {
        public static string GetLocalizedString(string key)
        {
            return SPUtility.GetLocalizedString("$Resources:Sysabex.Utilities.Licensing.LicenseManagement, " + key, "Sysabex.Utilities.Licensing.LicenseManagement", GetCurrentLCID());
        }

        private static uint GetCurrentLCID()
        {
            // Any failure reading the central administration locale falls back to the fixed LCID
            // 0x409, so lookups still return a string.
            uint num = 0x409;
            try
            {
                num = (uint)SPAdministrationWebApplication.Local.Sites[0].RootWeb.Locale.LCID;
            }
            catch
            {
                num = 0x409;
            }
            return num;
        }
    }
}
