using System;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public partial class ListFormsExtensibilityProvider
    {
        /// <summary>The web part's XML with the web's URL as the {siteurl} token, which provisioning resolves on the target web.</summary>
        private string TokenizeWebPartXml(Web web, string xml)
        {
            string url = web.EnsureProperty(w => w.Url).TrimEnd('/');
            return Regex.Replace(xml, Regex.Escape(url), "{siteurl}", RegexOptions.IgnoreCase);
        }
    }
}
