/*
 * Provides the {siteurl} token, which is replaced with the web's absolute URL; the value is read
 * once and cached.
 */
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers.TokenDefinitions;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public class SiteUrlToken : TokenDefinition
    {
        /// <summary>
        /// Any token strings passed in are ignored; the token text is always {siteurl}.
        /// </summary>
        public SiteUrlToken(Microsoft.SharePoint.Client.Web web, params string[] token)
            : base(web, "{siteurl}")
        {
        }

        public override string GetReplaceValue()
        {
            if (CacheValue == null)
            {
                // Loads Url only if it is not already loaded; later calls return the cached value.
                Web.EnsureProperty(w => w.Url);
                CacheValue = Web.Url;
            }

            return CacheValue;
        }
    }
}
