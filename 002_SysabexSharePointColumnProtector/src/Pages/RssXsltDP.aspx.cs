/*
 * Page code-behind whose only logic is a licence check on load; the protected fields are control
 * references that ASP.NET fills from the page markup. When the product licence is not reported as
 * installed, the request is sent to RssXsltDP.aspx under the current web's _layouts path, with the
 * same query string, via UrlHelper.GetFullUrl.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Sysabex.SharePointColumnProtectorPro.Business;

#region License hints
// For using licensing:
using Sysabex.Utilities.Licensing.ClientLicensing;
#endregion

namespace Sysabex.SharePointColumnProtectorPro.Pages
{
    public class RssXsltDP : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl HtmlRootTag;
        protected Microsoft.SharePoint.WebControls.CssLink Csslink1;
        protected System.Web.UI.WebControls.Label ContentFrameTitle;
        protected System.Web.UI.WebControls.Label ContentFrameDescription;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
        protected System.Web.UI.WebControls.Label LastModified;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral2;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral3;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Check licensing, but never write info
            bool isLicensed = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;

            if (!isLicensed)
            {
                // For a web at /sites/a and a query List=x, the relative target is
                // /sites/a/_layouts/RssXsltDP.aspx?List=x before UrlHelper builds the full URL.
                // Response.Redirect(string) ends the response, so nothing after it runs.
                string fullUrl = UrlHelper.GetFullUrl(SPContext.Current.Site, this.Page.Request.Url.AbsoluteUri, SPContext.Current.Web.ServerRelativeUrl + "/_layouts/RssXsltDP.aspx?" + this.Page.Request.QueryString);
                this.Page.Response.Redirect(fullUrl);
            }
        }
    }
}
