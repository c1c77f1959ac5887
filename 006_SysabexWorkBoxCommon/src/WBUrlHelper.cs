/*
 * Builds absolute URLs. GetFullUrl keeps the scheme and host of requestUrl and appends the
 * server-relative path after removing up to two leading slashes. GetWebServiceSiteUrl points at
 * the web's webpartpages.asmx service on localhost over http.
 */
using System;
using Microsoft.SharePoint;

namespace Sysabex.WorkBox.Common {
    public sealed class WBUrlHelper
    {
        public static string GetFullUrl(SPSite site, string requestUrl, string serverRelativeUrl)
        {
            string serverUrl = requestUrl;

            try
            {
                if (requestUrl.IndexOf(@"/", 9) > -1)
                    serverUrl = requestUrl.Substring(0, requestUrl.IndexOf(@"/", 9));
            }
            catch { }

            if (serverRelativeUrl.Length > 0 && serverRelativeUrl.IndexOf(@"/") == 0)
                serverRelativeUrl = serverRelativeUrl.Substring(1);

            if (serverRelativeUrl.Length > 0 && serverRelativeUrl.IndexOf(@"/") == 0)
                serverRelativeUrl = serverRelativeUrl.Substring(1);

            var url = serverUrl + "/" + serverRelativeUrl;

            return url;
        }

        public static string GetWebServiceSiteUrl(SPWeb web, string requestUrl)
        {
            string relativeUrl = web.ServerRelativeUrl;
            if (relativeUrl.Equals("/"))
                relativeUrl = string.Empty;

            string fullUrl = string.Empty;
            // Port 80 is left out of the URL; any other port is written after localhost.
            if (web.Site.Port != 80)
            {
                fullUrl = "http://localhost:" + web.Site.Port + relativeUrl + @"/_vti_bin/webpartpages.asmx";
            }
            else
            {
                fullUrl = "http://localhost" + relativeUrl + @"/_vti_bin/webpartpages.asmx";
            }
            return fullUrl;
        }

    }
}
