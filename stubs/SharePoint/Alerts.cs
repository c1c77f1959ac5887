// Stand-in for SharePoint's alerts: templates are <AlertTemplate Name="" HandlerAssembly="" HandlerClass=""/>
// elements of the farm file, a list names its template in its AlertTemplate attribute, and a web holds
// <Alert Id="" Title="" List="" User="" Template="" Item=""/> elements. Alerts are immediate: saving an item
// mails each alert's user at once, through the template's notification handler if it names one. Also
// the securable-object interface shared by webs, lists and items.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public interface ISecurableObject
    {
        SPRoleAssignmentCollection RoleAssignments { get; }
    }

    public partial class SPWeb : ISecurableObject
    {
        public SPAlertCollection Alerts
        {
            get { return new SPAlertCollection(this); }
        }

        /// <summary>
        /// AllUsers is simply SiteUsers here. In SharePoint, SiteUsers holds every user of the site
        /// collection, while AllUsers holds only the users given rights on the web or who have
        /// visited it.
        /// </summary>
        public SPUserCollection AllUsers
        {
            get { return SiteUsers; }
        }
    }

    public partial class SPList : ISecurableObject
    {
        public SPAlertTemplate AlertTemplate
        {
            get { return SPAlertTemplate.Find(FarmFile.Attr(Element, "AlertTemplate")); }
            set { Element.SetAttributeValue("AlertTemplate", value == null ? null : value.Name); }
        }
    }

    public partial class SPListItem : ISecurableObject
    {
    }

    public class SPAlertTemplate
    {
        public string Name { get; private set; }

        internal static SPAlertTemplate Find(string name)
        {
            return FarmFile.Root.Elements("AlertTemplate").Any(t => FarmFile.Attr(t, "Name") == name) ? new SPAlertTemplate { Name = name } : null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SPAlertTemplateCollection
    {
        public SPAlertTemplateCollection(SPWebService service)
        {
        }

        public SPAlertTemplate this[string name]
        {
            get { return SPAlertTemplate.Find(name); }
        }
    }

    public class SPAlert
    {
        private readonly SPWeb web;
        private readonly XElement element;

        internal SPAlert(SPWeb web, XElement element)
        {
            this.web = web;
            this.element = element;
        }

        public string Title
        {
            get { return FarmFile.Attr(element, "Title"); }
        }

        public Guid ListID
        {
            get { return new Guid(FarmFile.Attr(element, "List")); }
        }

        public SPList List
        {
            get { return web.Lists[ListID]; }
        }

        public SPListItem Item
        {
            get { return ItemId == 0 ? null : List.GetItemById(ItemId); }
        }

        internal int ItemId
        {
            get { return element.Attribute("Item") == null ? 0 : (int)element.Attribute("Item"); }
        }

        public int UserId
        {
            get { return (int)element.Attribute("User"); }
        }

        public SPUser User
        {
            get { return web.SiteUsers.GetByID(UserId); }
        }

        public string AlertTemplateName
        {
            get { return FarmFile.Attr(element, "Template"); }
        }

        public SPAlertTemplate AlertTemplate
        {
            get { return SPAlertTemplate.Find(AlertTemplateName); }
            set { element.SetAttributeValue("Template", value == null ? null : value.Name); }
        }

        /// <summary>
        /// Does nothing, since the AlertTemplate setter writes the element at once. SharePoint
        /// saves an alert's changes only when Update is called.
        /// </summary>
        public void Update()
        {
        }
    }

    internal static class AlertMail
    {
        /// <summary>Mails the users of the item's alerts the item's fields, the changed ones marked edited.</summary>
        internal static void Raise(SPListItem item, int eventType, ICollection<string> changed)
        {
            SPList list = item.ParentList;
            SPWeb web = list.ParentWeb;
            foreach (SPAlert alert in web.Alerts.Where(a => a.ListID == list.ID && (a.ItemId == 0 || a.ItemId == item.ID)))
            {
                SPField[] fields = list.Fields.Where(f => !f.Hidden && item[f.InternalName] != null).ToArray();
                var body = new StringBuilder("<html><body><table>");
                foreach (SPField field in fields)
                {
                    string value = HttpUtility.HtmlEncode(FarmFile.Text(item[field.InternalName]));
                    body.Append("<tr><td class=\"formlabel\">" + field.Title + ":</td><td class=\"formbody\">"
                        + (changed.Contains(field.InternalName) ? "<span class=\"edited\">" + value + "</span>" : value) + "</td></tr>");
                }
                body.Append("<tr><td class=\"descriptiontext\">" + alert.Title + "</td></tr></table></body></html>");
                var ahp = new SPAlertHandlerParams
                {
                    a = alert,
                    siteId = web.Site.ID,
                    webId = web.ID,
                    body = body.ToString(),
                    headers = new StringDictionary { { "to", alert.User.Email }, { "subject", list.Title + " - " + item.Title } },
                    eventData = new[] { new SPAlertEventData { itemId = item.ID, eventType = eventType,
                        eventXml = new XElement("Fields", fields.Select(f => new XElement("Field", new XAttribute("Name", f.InternalName)))).ToString() } },
                };
                XElement template = FarmFile.Root.Elements("AlertTemplate").FirstOrDefault(t => FarmFile.Attr(t, "Name") == alert.AlertTemplateName);
                string handler = template == null ? string.Empty : FarmFile.Attr(template, "HandlerClass");
                try
                {
                    if (handler.Length > 0)
                    {
                        ((IAlertNotifyHandler)Activator.CreateInstance(Type.GetType(handler + ", " + FarmFile.Attr(template, "HandlerAssembly"), true))).OnNotification(ahp);
                    }
                    else
                    {
                        Microsoft.SharePoint.Utilities.SPUtility.SendEmail(web, ahp.headers, ahp.body);
                    }
                }
                catch (Exception ex)
                {
                    // Alerts go out apart from the change, so a failed one leaves the item saved.
                    Console.Error.WriteLine("Alert '{0}' could not be sent: {1}", alert.Title, ex.Message);
                }
            }
        }
    }

    public class SPAlertCollection : IEnumerable<SPAlert>
    {
        private readonly SPAlert[] alerts;

        internal SPAlertCollection(SPWeb web)
        {
            alerts = web.Element.Elements("Alert").Select(e => new SPAlert(web, e)).ToArray();
        }

        public int Count
        {
            get { return alerts.Length; }
        }

        public SPAlert this[int index]
        {
            get { return alerts[index]; }
        }

        public IEnumerator<SPAlert> GetEnumerator()
        {
            return ((IEnumerable<SPAlert>)alerts).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPAlertEventData
    {
        public int itemId;
        public int eventType;
        public string eventXml;
    }

    /// <summary>What the alert timer hands a notification handler: the alert, its events and the mail to send.</summary>
    public class SPAlertHandlerParams
    {
        public SPAlert a;
        public Guid siteId;
        public Guid webId;
        public SPAlertEventData[] eventData;
        public StringDictionary headers;
        public string body;
    }

    public interface IAlertNotifyHandler
    {
        bool OnNotification(SPAlertHandlerParams ahp);
    }
}

namespace Microsoft.SharePoint.Administration
{
    public partial class SPWebApplication
    {
        public SPWebService Parent
        {
            get { return WebService; }
        }
    }
}
