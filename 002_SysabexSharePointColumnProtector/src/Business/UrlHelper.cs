/*
 * Static helpers that build URLs for SharePoint pages and read required query-string values. The
 * URL builders combine a web's or request's address with paths or parameters and can apply
 * SPEncode.UrlEncode. The query helpers turn a missing or badly formed value into an SPException
 * with a resource message, so callers deal with a single exception type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

using Sysabex.SharePointColumnProtectorPro.Resources;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Sysabex.SharePointColumnProtectorPro.Common;

namespace Sysabex.SharePointColumnProtectorPro.Business {
    static class UrlHelper {
        private static SCPLogger logger = new SCPLogger("UrlHelper");

        /// <summary>
        /// Picks the localised guide by the web's regional locale ID; every other locale gets the
        /// English file name.
        /// </summary>
        public static string GetUserGuideFileName ( SPWeb web ) {
            switch ( web.RegionalSettings.LocaleId) {
                case 1045 : { // PL
                    return "SCP 2007 - Instrukcja Uzytkownika.pdf";
                }
                default : {
                    return "SCP 2007 - User Guide.pdf";
                }
            } // end: switch
        } // end: GetUserGuideFileName ( )

        // http://host:port/SubSite
        public static string GetFullUrl(SPSite site, string requestUrl, string serverRelativeUrl) {
            string url = requestUrl;

            try {
                if (requestUrl.IndexOf("/", 9) > -1)
                    url = requestUrl.Substring(0, requestUrl.IndexOf("/", 9));
            }
            catch {
            }

            if (serverRelativeUrl.Length > 0 && serverRelativeUrl.IndexOf("/") == 0) {
                serverRelativeUrl = serverRelativeUrl.Substring(1);
            }

            if (serverRelativeUrl.Length > 0 && serverRelativeUrl.IndexOf("/") == 0) {
                serverRelativeUrl = serverRelativeUrl.Substring(1);
            }

            string fullUrl = url + "/" + serverRelativeUrl;

            return fullUrl;
        }

        /// <summary>
        /// Names and values are appended as given, without encoding. Example: a.aspx with List=x
        /// and ctId=y gives a.aspx?List=x&amp;ctId=y; an empty array returns the URL with no
        /// question mark.
        /// </summary>
        public static string CreateQueryUrl(string url, params KeyValuePair<string, string>[] queryParameters) {
            StringBuilder urlBuider = new StringBuilder(url);

            if (null == queryParameters) {
                return url;
            }

            int paramCount = queryParameters.Length;

            if (paramCount > 0) {
                urlBuider.Append("?");
            }

            int idx = 0;

            foreach (KeyValuePair<string, string> kv in queryParameters) {

                urlBuider.Append(kv.Key);
                urlBuider.Append("=");
                urlBuider.Append(kv.Value);

                idx++;

                if (idx < paramCount) {
                    urlBuider.Append("&");
                }
            }

            return urlBuider.ToString();
        } // end: CreateQueryUrl ( )

        public static string GetAbsoluteUrl(SPWeb web, bool encoded) {
            string url = web.Url;

            if (!encoded) {
                return url;
            }

            return SPEncode.UrlEncode(url);
        } // end: GetAbsoluteUrl

        public static string GetAbsoluteUrl(SPWeb web, HttpContext context, bool encoded) {
            // PathAndQuery already starts with "/". Only the scheme and authority of the web URL
            // are used, so its own path is not repeated.
            string url = new Uri(web.Url).GetLeftPart(UriPartial.Authority) + context.Request.Url.PathAndQuery;

            if (!encoded) {
                return url;
            }

            return SPEncode.UrlEncode(url);
        } // end: GetAbsoluteUrl ( )

        public static string GetAbsoluteUrl(HttpContext context, bool encoded) {
            string url = context.Request.Url.AbsoluteUri;

            if (!encoded) {
                return url;
            }

            return SPEncode.UrlEncode(url);
        } // end: GetAbsoluteUrl ( )

        public static string GetQueryValue(HttpRequest request, string key, string errorMessage) {
            // Throws SPException with the caller's message when the key is absent; an empty value
            // is returned, not rejected.
            if (null == request.QueryString[key]) {
                throw new SPException(errorMessage);
            }

            return request.QueryString[key];
        }

        public static Guid GetListID(HttpRequest request) {
            // A missing key raises the SPException from GetQueryValue, and that exception passes
            // through; only a Guid FormatException is logged and replaced by the not-a-Guid
            // message.
            try {
                return new Guid(GetQueryValue(request, "List", Resources.Sysabex_SharepointColumnProtectorPro.Exception_ListIDNotExistMsg));
            }
            catch (FormatException fEx) {
                logger.Unexpected ( fEx.Message );
                throw new SPException(Resources.Sysabex_SharepointColumnProtectorPro.Exception_ListIDNotGuidMsg);
            }
        }

        public static string GetContentTypeID(HttpRequest request) {
            return GetQueryValue(request, "ctId", Resources.Sysabex_SharepointColumnProtectorPro.Exception_ContentTypeIDNotExistMsg);
        }

        public static string GetServerRelativeUrl(SPWeb web) {
            string serverRelativeUrl = web.ServerRelativeUrl;

            // Adds a trailing slash without doubling it at the root: / stays /, while /sites/a
            // becomes /sites/a/.
            if (serverRelativeUrl != "/") {
                serverRelativeUrl += "/";
            }

            return serverRelativeUrl;
        } // end: GetServerRelativeUrl ( )
    } // end: class
}
