/*
 * Holds one field's internal name with display and edit flags, both allowed by default.
 */
using Microsoft.SharePoint;

namespace Sysabex.WorkBox.Common
{
    public sealed class WBListFieldPermission
    {
        public string FieldInternalName = string.Empty;

        public bool AllowDisplay = true;
        public bool AllowEdit = true;

        public WBListFieldPermission()
        {
        }
    }
}
