// Stand-in for SharePoint's search engine, which is not rebuilt: a query matches the titles of the
// farm file's list items, and the results web parts show those matches.
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Search.Query
{
    public class QueryService
    {
        /// <summary>The items whose title holds the text, as an All_Results document.</summary>
        internal static XElement Search(string text)
        {
            return new XElement("All_Results", Microsoft.SharePoint.Administration.FarmFile.Root.Descendants("Item")
                .Where(i => !string.IsNullOrEmpty(text) && Microsoft.SharePoint.Administration.FarmFile.Attr(i, "Title").IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(i => new XElement("Result", new XElement("title", Microsoft.SharePoint.Administration.FarmFile.Attr(i, "Title")), new XElement("id", Microsoft.SharePoint.Administration.FarmFile.Attr(i, "Id")))));
        }

        private static string Text(string queryXml)
        {
            return XElement.Parse(queryXml).Descendants().Where(e => e.Name.LocalName == "QueryText").Select(e => e.Value).FirstOrDefault();
        }

        public string Query(string queryXml)
        {
            return new XElement("ResponsePacket", new XElement("Response", Search(Text(queryXml)))).ToString();
        }

        public DataSet QueryEx(string queryXml)
        {
            var table = new DataTable("RelevantResults");
            table.Columns.Add("Title");
            foreach (XElement result in Search(Text(queryXml)).Elements())
            {
                table.Rows.Add((string)result.Element("title"));
            }
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        public string Registration(string registrationXml)
        {
            return new XElement("ProviderInfo", new XElement("Status", "SUCCESS")).ToString();
        }

        public string Status()
        {
            return "ONLINE";
        }
    }
}

namespace Microsoft.SharePoint.Search.Internal.WebControls
{
    /// <summary>A web part that renders only its contents (Mono's WebPart has no frame of its own).</summary>
    public class SearchWebPart : WebPart
    {
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            RenderContents(writer);
        }
    }

    /// <summary>Runs the query of the request's k parameter and lists the matching titles.</summary>
    public class CoreResultsWebPart : SearchWebPart
    {
        private XmlDocument xmlResponseDoc;

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            xmlResponseDoc = new XmlDocument();
            xmlResponseDoc.LoadXml(Microsoft.SharePoint.Search.Query.QueryService.Search(HttpContext.Current.Request.QueryString["k"]).ToString());
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            foreach (XmlNode title in xmlResponseDoc.SelectNodes("//title"))
            {
                writer.Write("<div class=\"srch-Title\">" + HttpUtility.HtmlEncode(title.InnerText) + "</div>");
            }
        }
    }

    public class SearchSummaryWebPart : SearchWebPart
    {
    }

    public class SearchStatsWebPart : SearchWebPart
    {
    }

    public class SearchPagingWebPart : SearchWebPart
    {
    }
}
