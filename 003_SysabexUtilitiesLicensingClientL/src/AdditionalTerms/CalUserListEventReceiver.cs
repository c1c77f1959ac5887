using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
    /// <summary>
    /// List Item Events.
    /// </summary>
    public class CalUserListEventReceiver : SPItemEventReceiver
    {
        /// <summary>
        /// An item is being added.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);
        }

        /// <summary>
        /// An item is being updated.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);

            // Event firing is off during this call so that list changes made by CalManagement do
            // not raise this receiver again on the same thread.
            this.DisableEventFiring();
            CalManagement.OnUpdatingEventReceiver(properties);
            this.EnableEventFiring();
        }

        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);
            // Unlike the update path, deletion runs with event firing left on.
            CalManagement.OnDeletingEventReceiver(properties);
        }
    }
}
