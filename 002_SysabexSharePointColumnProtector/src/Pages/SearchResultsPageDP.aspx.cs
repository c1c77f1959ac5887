/*
 * Search results page code-behind. Unlicensed requests are redirected to searchresultsDP.aspx
 * under the current web's _layouts path, with the original query string. The page subscribes to
 * the core results web part's PreRender event, which fires after the query has run. The handler
 * reads the web part's private xmlResponseDoc field through reflection, takes the first
 * All_Results node, and passes each child result to CheckResult on its own thread, joining each
 * thread before starting the next. CheckResult logs a timestamp and the result's XML under
 * elevated privileges. Errors in the handler and in logging are caught and discarded, so rendering
 * continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Search.Internal.WebControls;

using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.Common;

// For using licensing:
using Sysabex.Utilities.Licensing.ClientLicensing;
using System.Threading;

namespace Sysabex.SharePointColumnProtectorPro.Pages
{
    public class SearchResultsPageDP : System.Web.UI.Page
    {
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral2;
        protected System.Web.UI.WebControls.DropDownList SearchScope;
        protected System.Web.UI.WebControls.TextBox SearchString;
        protected System.Web.UI.WebControls.ImageButton ImgGoSearch;
        protected System.Web.UI.WebControls.PlaceHolder SearchSummary;
        protected SearchSummaryWebPart SearchSummaryWebPart1;
        protected SearchStatsWebPart SearchStatsWebPart1;
        protected SearchPagingWebPart SearchPagingWebPart1;
        protected CoreResultsWebPart CoreResultsWebPart1;
        protected SearchPagingWebPart SearchPagingWebPart2;

        private SCPLogger _logger = new SCPLogger("SearchResultsPageDP");

        protected void Page_Load(object sender, EventArgs e)
        {
            // Check licensing, but never write info
            bool isLicensed = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
            if (!isLicensed)
            {
                string fullUrl = UrlHelper.GetFullUrl(SPContext.Current.Site, this.Page.Request.Url.AbsoluteUri, SPContext.Current.Web.ServerRelativeUrl + "/_layouts/searchresultsDP.aspx?" + this.Page.Request.QueryString);
                // Response.Redirect(string) ends the response, so unlicensed requests never attach
                // the handler below.
                this.Page.Response.Redirect(fullUrl);
            }

            // The subscription is added during Load, before the web part's PreRender phase, so it
            // fires on the same request; each request builds a new page and adds one subscription.
            this.CoreResultsWebPart1.PreRender += new EventHandler(CoreResultsWebPart1_PreRender);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        private List<XmlNode> exchangedResults = new List<XmlNode>();

        private void CoreResultsWebPart1_PreRender(object sender, EventArgs e)
        {
            exchangedResults = new List<XmlNode>();
            try
            {
                    SPUser sPUser = SPContext.Current.Web.CurrentUser;
                    // Reads the non-public field by name through reflection. If the field is
                    // absent, InvokeMember throws, and the outer catch discards the error. A null
                    // value means there is no response document, and nothing is done.
                    XmlDocument responseDOM = (XmlDocument)typeof(CoreResultsWebPart).InvokeMember("xmlResponseDoc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, this.CoreResultsWebPart1, null);
                    if (responseDOM != null)
                    {
                        // The // path takes the first All_Results element anywhere in the
                        // response, at any depth.
                        XmlNode resultsNode = responseDOM.SelectSingleNode("//All_Results");
                        if (resultsNode != null && resultsNode.ChildNodes.Count > 0)
                        {
                            ThreadStart start = null;
                            IEnumerator enumerator = resultsNode.ChildNodes.GetEnumerator();
                            try
                            {
                                start = null;
                                XmlNode result;
                                while (enumerator.MoveNext())
                                {
                                    result = (XmlNode)enumerator.Current;
                                    if (start == null)
                                    {
                                        // The delegate is created once and reads the shared result
                                        // variable, not a copy. Because each thread is joined
                                        // before the next MoveNext, every run sees the node
                                        // assigned just before it. The threads run strictly one
                                        // after another.
                                        start = delegate
                                        {
                                            CheckResult(result);
                                        };
                                    }
                                    ThreadStart threadStart = start;
                                    Thread thread = new Thread(threadStart);
                                    thread.Start();
                                    thread.Join();
                                }
                            }
                            finally
                            {
                                // Disposes the enumerator if it supports IDisposable, the same
                                // cleanup a foreach loop would do.
                                IDisposable disposable = enumerator as IDisposable;
                                if (disposable != null)
                                {
                                    disposable.Dispose();
                                }
                            }
                        }
                    }
            }
            catch (Exception)
            {
            }
        }

        private void CheckResult(object userObj)
        {
            // Casts the argument to XmlNode and forwards it to the typed overload.
            CheckResult((XmlNode)userObj);
        }

        private void CheckResult(XmlNode result)
        {
                // Logging runs under the process identity; any logging exception is caught inside
                // the delegate, so it never reaches the calling thread.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {
                        // Writes entries such as "<timestamp> -> <Result>…</Result>"; the
                        // timestamp uses the current culture's default DateTime format.
                        _logger.Unexpected(DateTime.Now.ToString() + " -> " + result.OuterXml);
                    }
                    catch (Exception ex) { }
                });
        }
    }
}
