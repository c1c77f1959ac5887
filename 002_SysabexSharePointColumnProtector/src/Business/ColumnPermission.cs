namespace Sysabex.SharePointColumnProtectorPro.Business
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contains user rights on a single site column.
    /// </summary>
    public class ColumnPermission
    {
        /// <summary>
        /// ColumnPermission constructor.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        public ColumnPermission(string columnName)
            : this(columnName, Guid.Empty, string.Empty, string.Empty, string.Empty, false, -1)
        {
            
        }

        /// <summary>
        /// ColumnPermission constructor. 
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="columnID">Column ID.</param>
        /// <param name="editCommaSeparatedAccounts">Comma separated accounts which are allowed to edit column value.</param>
        /// <param name="displayCommaSeparatedAccounts">Comma separated accounts which are allowed to view column value.</param>
        /// <param name="denyCommaSeparatedAccounts">Comma separated accounts which are explicitely not allowed to access column value.</param>
        /// <param name="readOnly">Indicating whether column is read-only or not.</param>
        /// <param name="order">Field order.</param>
        public ColumnPermission(
            string columnName,
            Guid columnID,
            string editCommaSeparatedAccounts,
            string displayCommaSeparatedAccounts,
            string denyCommaSeparatedAccounts,
            bool readOnly,
            int order)
        {
            // The single-argument constructor passes empty account strings, Guid.Empty and order
            // -1, so a permission built from a name alone matches no real column ID in Get.
            this.EditCommaSeparatedAccounts = editCommaSeparatedAccounts;
            this.DisplayCommaSeparatedAccounts = displayCommaSeparatedAccounts;
            this.DenyCommaSeparatedAccounts = denyCommaSeparatedAccounts;
            this.ColumnName = columnName;
            this.ColumnID = columnID;
            // ReadOnly and Order have private setters, so they are fixed here; only the account
            // lists and identity can change afterwards.
            this.ReadOnly = readOnly;
            this.Order = order;
        }

        /// <summary>
        /// Column name.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Column ID.
        /// </summary>
        public Guid ColumnID { get; set; }

        /// <summary>
        /// Comma separated accounts which are allowed to edit column value.
        /// </summary>
        public string EditCommaSeparatedAccounts { get; set; }

        /// <summary>
        /// Comma separated accounts which are allowed to view column value.
        /// </summary>
        public string DisplayCommaSeparatedAccounts { get; set; }

        /// <summary>
        /// Comma separated accounts which are explicitely not allowed to access column value.
        /// </summary>
        public string DenyCommaSeparatedAccounts { get; set; }

        /// <summary>
        /// Indicates whether column is read-only or not.
        /// </summary>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// Field order.
        /// </summary>
        public int Order { get; private set; }

        /// <summary>
        /// Gets column permission with specific column ID.
        /// </summary>
        /// <param name="columnPermissions">Column permissions collection.</param>
        /// <param name="columnId">Column ID.</param>
        /// <returns>Instance of ColumnPermission class.</returns>
        public static ColumnPermission Get(List<ColumnPermission> columnPermissions, Guid columnId)
        {
            // Linear scan returning the first match, so if two entries share a column ID the later
            // one is never returned.
            foreach (var columnPermission in columnPermissions)
            {
                // With Guid.Empty as the search key, this matches any entry built by the name-only
                // constructor.
                if (columnPermission.ColumnID == columnId)
                    return columnPermission;
            }

            // Callers must handle null when no entry has the ID; an empty list also yields null.
            return null;
        }

        /// <summary>
        /// Comparator which sorts column permissions by ReadOnly property, then by Order property.
        /// </summary>
        /// <param name="x">First instance to compare.</param>
        /// <param name="y">Second instance to compare.</param>
        /// <returns>0 if both are equal, 1 if first object is read-only but second is not read-only, -1 if first is not read-only but second is read-only.</returns>
        public static int SortByReadOnly(ColumnPermission x, ColumnPermission y)
        {
            // bool.CompareTo orders false before true, so editable columns sort ahead of read-only
            // ones.
            var readOnlyResult = x.ReadOnly.CompareTo(y.ReadOnly);
            if (readOnlyResult == 0)
            {
                // Within the same ReadOnly group, lower Order comes first; name-only entries with
                // order -1 sort to the front of their group.
                return x.Order.CompareTo(y.Order);
            }

            return readOnlyResult;
        }
    }
}
