/*
 * Adds two Web helpers: one cuts a server-relative URL down to the part below the web, and one
 * loads a page's shared web parts with retries.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.WebParts;
using System;
using System.Collections.Generic;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public static class WebExtensions
    {
        /// <summary>
        /// Needs web.ServerRelativeUrl to be loaded. It removes everything up to the end of the
        /// first case-insensitive match, so web "/sites/a" turns "/sites/a/Lists/X" into
        /// "/Lists/X". For the root web, "/" trims to an empty string, which matches at index 0, so
        /// the URL is returned unchanged. A URL that does not contain the web URL is also returned
        /// as is.
        /// </summary>
        public static string GetRelativeUrl(this Microsoft.SharePoint.Client.Web web, string serverRelativeUrl)
        {
            var url = serverRelativeUrl;
            var webUrl = web.ServerRelativeUrl.TrimEnd('/');
            int index = url.IndexOf(webUrl, StringComparison.OrdinalIgnoreCase);
            if (index > -1)
            {
                int index2 = index + webUrl.Length;
                url = url.Substring(index2, url.Length - index2);
            }

            return url;
        }

        public static IEnumerable<WebPartDefinition> GetWebPartsNoCheckVersion(this Microsoft.SharePoint.Client.Web web, string serverRelativePageUrl)
        {
            if (String.IsNullOrEmpty(serverRelativePageUrl))
                throw (serverRelativePageUrl == null)
                    ? new ArgumentNullException("serverRelativePageUrl")
                    : new ArgumentException("The passed argument is a zero-length string or contains only whitespace.", "serverRelativePageUrl");


            // The shared scope reads the page's common web parts and not a user's personalized
            // ones.
            LimitedWebPartManager wpmgr = web.GetFileByServerRelativeUrl(serverRelativePageUrl).GetLimitedWebPartManager(PersonalizationScope.Shared);
            var result = web.Context.LoadQuery(
                wpmgr.WebParts.IncludeWithDefaultProperties(
                wp => wp.Id,
                wp => wp.ZoneId,
                wp => wp.WebPart,
                wp => wp.WebPart.Title,
                wp => wp.WebPart.Properties,
                wp => wp.WebPart.Hidden));


            // Up to 10 retries with a 500 ms delay; the returned collection is filled only after
            // this call completes.
            ClientContextExtensions.ExecuteQueryRetry(web.Context, 10, 500);
            return result;
        }
    }
}
