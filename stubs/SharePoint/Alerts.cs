// Stand-in for SharePoint's alerts: templates are <AlertTemplate Name=""/> elements of the farm file,
// a list names its template in its AlertTemplate attribute, and a web holds
// <Alert Id="" Title="" List="" User="" Template="" Item=""/> elements. Also the securable-object
// interface shared by webs, lists and items.
using System;
using System.Collections.Specialized;
using System.Linq;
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
            get { return element.Attribute("Item") == null ? null : List.GetItemById((int)element.Attribute("Item")); }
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

        public void Update()
        {
        }
    }

    public class SPAlertCollection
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
