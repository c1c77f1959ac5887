// Stand-in for SharePoint's list event receivers: receivers added to a list (EventReceiver
// elements: Type, Assembly, Class) run when an item is added, updated or deleted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003
    }

    public class SPEventReceiverDefinition
    {
        internal readonly XElement Element;

        internal SPEventReceiverDefinition(XElement element)
        {
            Element = element;
        }

        public SPEventReceiverType Type
        {
            get { return (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), FarmFile.Attr(Element, "Type")); }
        }

        public string Assembly
        {
            get { return FarmFile.Attr(Element, "Assembly"); }
        }

        public string Class
        {
            get { return FarmFile.Attr(Element, "Class"); }
        }

        public void Delete()
        {
            Element.Remove();
        }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        private readonly XElement list;

        internal SPEventReceiverDefinitionCollection(XElement list)
        {
            this.list = list;
        }

        private List<SPEventReceiverDefinition> Items
        {
            get { return list.Elements("EventReceiver").Select(e => new SPEventReceiverDefinition(e)).ToList(); }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public SPEventReceiverDefinition this[int index]
        {
            get { return Items[index]; }
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            list.Add(new XElement("EventReceiver", new XAttribute("Type", receiverType), new XAttribute("Assembly", assembly), new XAttribute("Class", className)));
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPItemEventDataCollection
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object this[string fieldName]
        {
            get
            {
                object value;
                return Values.TryGetValue(fieldName, out value) ? value : null;
            }
            set { Values[fieldName] = value; }
        }
    }

    public class SPItemEventProperties
    {
        internal SPItemEventProperties(SPListItem item, SPEventReceiverType type)
        {
            EventType = type;
            List = item.ParentList;
            // Only ItemAdding gets a null ListItem here; ItemDeleted still receives the removed
            // item, where SharePoint gives null in both.
            ListItem = type == SPEventReceiverType.ItemAdding ? null : item;
            AfterProperties = new SPItemEventDataCollection();
            foreach (KeyValuePair<string, string> change in item.Changes)
            {
                AfterProperties[change.Key] = change.Value;
            }
        }

        public SPEventReceiverType EventType { get; private set; }

        public bool Cancel { get; set; }

        public string ErrorMessage { get; set; }

        public SPList List { get; private set; }

        public SPWeb Web
        {
            get { return List.ParentWeb; }
        }

        public Guid ListId
        {
            get { return List.ID; }
        }

        public SPListItem ListItem { get; private set; }

        public int ListItemId
        {
            get { return ListItem == null ? 0 : ListItem.ID; }
        }

        public SPItemEventDataCollection AfterProperties { get; private set; }
    }

    public class SPEventReceiverBase
    {
        protected bool EventFiringEnabled
        {
            get { return !Events.Disabled; }
            set { Events.Disabled = !value; }
        }

        protected void DisableEventFiring()
        {
            Events.Disabled = true;
        }

        protected void EnableEventFiring()
        {
            Events.Disabled = false;
        }
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties)
        {
        }

        public virtual void ItemUpdating(SPItemEventProperties properties)
        {
        }

        public virtual void ItemDeleting(SPItemEventProperties properties)
        {
        }

        public virtual void ItemAdded(SPItemEventProperties properties)
        {
        }

        public virtual void ItemUpdated(SPItemEventProperties properties)
        {
        }

        public virtual void ItemDeleted(SPItemEventProperties properties)
        {
        }
    }

    internal static class Events
    {
        [ThreadStatic]
        internal static bool Disabled;

        /// <summary>
        /// Runs the list's receivers of one event on an item. A "-ing" receiver may change the
        /// values (AfterProperties) or cancel, which fails the operation with its message.
        /// </summary>
        internal static bool Fire(SPListItem item, SPEventReceiverType type)
        {
            if (Disabled)
            {
                return true;
            }
            var properties = new SPItemEventProperties(item, type);
            foreach (SPEventReceiverDefinition definition in item.ParentList.EventReceivers.Where(d => d.Type == type))
            {
                var receiver = (SPItemEventReceiver)Activator.CreateInstance(System.Type.GetType(definition.Class + ", " + definition.Assembly, true));
                // Every receiver runs in turn on the calling thread, after-events included, so
                // ItemAdded, ItemUpdated and ItemDeleted finish before Update or Delete returns;
                // SharePoint runs those asynchronously unless they are registered as synchronous.
                typeof(SPItemEventReceiver).GetMethod(type.ToString()).Invoke(receiver, new object[] { properties });
                if (properties.Cancel)
                {
                    throw new SPException(properties.ErrorMessage ?? "The operation was cancelled by an event receiver.");
                }
            }
            // Values are copied back after every event type. By ItemAdded or ItemUpdated the
            // item's changes are already written and cleared, so a value set there waits for the
            // item's next Update; SharePoint disregards AfterProperties in after-events.
            foreach (KeyValuePair<string, object> value in properties.AfterProperties.Values)
            {
                item.Changes[value.Key] = FarmFile.Text(value.Value);
            }
            return true;
        }
    }
}
