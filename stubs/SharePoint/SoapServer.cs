// Stand-in for SharePoint's list and view web services (STSSOAP): Lists and Views answer from the farm file
// through SPContext.Current.Web, in the element shapes the callers read and patch.
using System;
using System.Linq;
using System.Web.Services;
using System.Xml.Linq;
using Microsoft.SharePoint.SoapServer.SoapXml;

namespace Microsoft.SharePoint.SoapServer.SoapXml
{
    /// <summary>An XML element carried through a SOAP call as it is; callers read and replace its OuterXml.</summary>
    public class SoapXmlElement : System.Xml.Serialization.IXmlSerializable
    {
        public string OuterXml { get; set; }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XElement wrapper = XElement.Load(reader.ReadSubtree());
            reader.Read();
            XElement element = wrapper.Elements().FirstOrDefault();
            OuterXml = element == null ? string.Empty : element.ToString(SaveOptions.DisableFormatting);
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(OuterXml))
            {
                writer.WriteRaw(OuterXml);
            }
        }
    }
}

namespace Microsoft.SharePoint.SoapServer
{
    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Lists : WebService
    {
        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset", Z = "#RowsetSchema";

        internal static SPList Find(string listName)
        {
            SPListCollection lists = SPContext.Current.Web.Lists;
            Guid id;
            return Guid.TryParse(listName, out id) ? lists[id] : lists[listName];
        }

        internal static SoapXmlElement Wrap(XElement element)
        {
            return new SoapXmlElement { OuterXml = element.ToString(SaveOptions.DisableFormatting) };
        }

        private static XElement ListXml(SPList list)
        {
            return new XElement("List", new XAttribute("ID", list.ID.ToString("B").ToUpperInvariant()), new XAttribute("Title", list.Title),
                new XElement("Fields", list.Fields.Cast<SPField>().Select(f => new XElement("Field", new XAttribute("ID", f.Id.ToString("B")),
                    new XAttribute("Name", f.InternalName), new XAttribute("DisplayName", f.Title), new XAttribute("Type", f.Type)))));
        }

        private static string[] FieldNames(SPList list, SoapXmlElement viewFields)
        {
            XElement fields = viewFields == null || string.IsNullOrEmpty(viewFields.OuterXml) ? null : XElement.Parse(viewFields.OuterXml);
            var names = fields == null ? new string[0] : fields.Descendants().Where(f => f.Name.LocalName == "FieldRef").Select(f => (string)f.Attribute("Name")).ToArray();
            return names.Length > 0 ? names : list.Fields.Cast<SPField>().Select(f => f.InternalName).ToArray();
        }

        private static XElement Rows(SPList list, string[] names)
        {
            return new XElement("listitems", new XAttribute(XNamespace.Xmlns + "rs", Rs), new XAttribute(XNamespace.Xmlns + "z", Z),
                new XElement(Rs + "data", list.Items.Cast<SPListItem>().Select(i => new XElement(Z + "row", new XAttribute("ows_ID", i.ID),
                    names.Where(n => n != "ID" && i[n] != null).Select(n => new XAttribute("ows_" + n, i[n]))))));
        }

        [WebMethod]
        public SoapXmlElement GetList(string listName)
        {
            return Wrap(ListXml(Find(listName)));
        }

        [WebMethod]
        public SoapXmlElement GetListAndView(string listName, string viewName)
        {
            SPList list = Find(listName);
            return Wrap(new XElement("ListAndView", ListXml(list), new XElement("View", new XElement("ViewFields",
                list.DefaultView.ViewFields.Select(n => new XElement("FieldRef", new XAttribute("Name", n)))))));
        }

        [WebMethod]
        public SoapXmlElement GetListItems(string listName, string viewName, SoapXmlElement query, SoapXmlElement viewFields, string rowLimit, SoapXmlElement queryOptions, string webID)
        {
            // Query, rowLimit, queryOptions, viewName and webID are ignored, so every item of the
            // list comes back, unlike SharePoint, which filters by the CAML query and row limit.
            SPList list = Find(listName);
            return Wrap(Rows(list, FieldNames(list, viewFields)));
        }

        [WebMethod]
        public SoapXmlElement GetListItemChanges(string listName, SoapXmlElement viewFields, string since, SoapXmlElement contains)
        {
            // The since and contains arguments are ignored and every item is returned, unlike
            // SharePoint, which returns only items changed after the given time.
            SPList list = Find(listName);
            XElement rows = Rows(list, FieldNames(list, viewFields));
            rows.AddFirst(ListXml(list).Element("Fields"));
            return Wrap(rows);
        }

        [WebMethod]
        public SoapXmlElement GetListItemChangesSinceToken(string listName, string viewName, SoapXmlElement query, SoapXmlElement viewFields, string rowLimit, SoapXmlElement queryOptions, string changeToken, SoapXmlElement contains)
        {
            // The change token is ignored and every item is returned on each call with no new
            // token, unlike SharePoint, which returns only changes since the token.
            SPList list = Find(listName);
            XElement rows = Rows(list, FieldNames(list, viewFields));
            rows.AddFirst(new XElement("Changes", ListXml(list)));
            return Wrap(rows);
        }

        /// <summary>Applies a Batch of Method elements (Cmd New, Update or Delete) and answers one Result per method.</summary>
        [WebMethod]
        public SoapXmlElement UpdateListItems(string listName, SoapXmlElement updates)
        {
            SPList list = Find(listName);
            var results = new XElement("Results");
            foreach (XElement method in XElement.Parse(updates.OuterXml).Elements().Where(e => e.Name.LocalName == "Method"))
            {
                var values = method.Elements().Where(e => e.Name.LocalName == "Field").ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);
                string cmd = (string)method.Attribute("Cmd");
                SPListItem item = cmd == "New" ? list.Items.Add() : list.GetItemById(int.Parse(values["ID"]));
                if (cmd == "Delete")
                {
                    item.Delete();
                }
                else
                {
                    foreach (var value in values.Where(v => v.Key != "ID"))
                    {
                        item[value.Key] = value.Value;
                    }
                    item.Update();
                }
                // ErrorCode is fixed at zero and a failing method throws out of the whole batch,
                // unlike SharePoint, which reports each method's failure in its own Result.
                results.Add(new XElement("Result", new XAttribute("ID", (string)method.Attribute("ID") + "," + cmd), new XElement("ErrorCode", "0x00000000")));
            }
            return Wrap(results);
        }

        [WebMethod]
        public void DeleteAttachment(string listName, string listItemID, string url)
        {
            SPListItem item = Find(listName).GetItemById(int.Parse(listItemID));
            item.Element.Elements("Attachment").Where(a => url.EndsWith("/" + (string)a.Attribute("Name"))).Remove();
        }

        [WebMethod]
        public string AddAttachment(string listName, string listItemID, string fileName, byte[] attachment)
        {
            SPListItem item = Find(listName).GetItemById(int.Parse(listItemID));
            item.Attachments.Add(fileName, attachment);
            return item.Attachments.UrlPrefix + fileName;
        }
    }

    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Views : WebService
    {
        private static XElement ViewXml(SPList list)
        {
            return new XElement("View", new XAttribute("Name", list.Title), new XAttribute("Url", list.DefaultViewUrl),
                new XElement("ViewFields", list.DefaultView.ViewFields.Select(n => new XElement("FieldRef", new XAttribute("Name", n)))));
        }

        [WebMethod]
        public SoapXmlElement GetView(string listName, string viewName)
        {
            // viewName is ignored and the list's default view is returned, named after the list
            // title, unlike SharePoint, which returns the named view.
            return Lists.Wrap(ViewXml(Lists.Find(listName)));
        }

        [WebMethod]
        public SoapXmlElement GetViewCollection(string listName)
        {
            return Lists.Wrap(new XElement("Views", ViewXml(Lists.Find(listName))));
        }

        [WebMethod]
        public SoapXmlElement GetViewHtml(string listName, string viewName)
        {
            SPList list = Lists.Find(listName);
            XElement view = ViewXml(list);
            view.Add(new XElement("ViewHeader", string.Join("", list.DefaultView.ViewFields.Select(n => "<th>" + n + "</th>"))));
            return Lists.Wrap(view);
        }
    }
}
