/*
 * Lists the field kinds used in provisioning; members after Invalid number upward from 1 in
 * declared order, so inserting or reordering one shifts every later value.
 */
namespace Sysabex.Packaging.ExtensibilityProviders.CSOM {

    /// <summary>
    /// Describes a field type for provisioning purposes.
    /// </summary>
    public enum ProvisioningFieldType {
        /// <summary>
        /// Zero is the default of this enum, so an unset value reads as Invalid.
        /// </summary>
        Invalid = 0x00,
        Integer,
        Text,
        Note,
        DateTime,
        Counter,
        Choice,
        Lookup,
        Boolean,
        Number,
        Currency,
        URL,
        Computed,
        Threading,
        Guid,
        MultiChoice,
        GridChoice,
        Calculated,
        File,
        Attachments,
        User,
        Recurrence,
        CrossProjectLink,
        ModStat,
        Error,
        ContentTypeId,
        PageSeparator,
        ThreadIndex,
        WorkflowStatus,
        AllDayEvent,
        WorkflowEventType,
        Geolocation,
        OutcomeChoice,
        /// <summary>
        /// Being last, MaxItems is 33, the count of the members before it.
        /// </summary>
        MaxItems
    }

}
