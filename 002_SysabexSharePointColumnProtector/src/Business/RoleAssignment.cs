using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    /// <summary>One member of a column permission: a user, a SharePoint group or a domain group, by login.</summary>
    [Serializable]
    public class RoleAssignment
    {
        public RoleAssignment()
        {
        }

        public RoleAssignment(SPRoleAssignment roleAssignment)
        {
            LoginName = roleAssignment.Member.LoginName;
        }

        [XmlAttribute("LoginName")]
        public string LoginName { get; set; }

        /// <summary>The members named in a comma-separated list of accounts.</summary>
        public static RoleAssignment[] GetArray(string commaSeparatedAccounts, SPList list)
        {
            return (commaSeparatedAccounts ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim()).Where(a => a.Length > 0).Select(a => new RoleAssignment { LoginName = a }).ToArray();
        }

        /// <summary>
        /// Whether the member is a SharePoint group of the web (then isGroup and group say which)
        /// that has the user among its users.
        /// </summary>
        public static bool Exist(SPGroupCollection groups, RoleAssignment role, SPUser user, out bool isGroup, out SPGroup group)
        {
            group = groups.Cast<SPGroup>().FirstOrDefault(g => string.Equals(g.Name, role.LoginName, StringComparison.OrdinalIgnoreCase));
            isGroup = group != null;
            return isGroup && group.Users.Cast<SPUser>().Any(u => string.Equals(u.LoginName, user.LoginName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether the user may see (edit false) or edit the field: a Deny member of the user's
        /// wins; an Edit member may see and edit; a Display member may see.
        /// </summary>
        public static bool Exist(SPUser user, SPGroupCollection groups, Field field, bool edit, ContentTypeManager manager)
        {
            if (user == null)
            {
                return false;
            }
            // The user's roles hold the Edit and Display members the user is; Deny members are
            // matched here, by login, SharePoint group or domain group.
            RoleAssignmentCollection roles = manager.UserRoles;
            Func<Permission, bool> holds = permission => permission != null && permission.Members != null && permission.Members.Any(m => roles[m.LoginName] != null);
            List<string> principalGroups;
            UserPrincipal principal;
            if (field.Deny != null && field.Deny.Members != null
                && field.Deny.Members.Any(m => PermissionManager.CheckIfUserIsInRole(m, user, groups, null, null, out principalGroups, out principal)))
            {
                return false;
            }
            return holds(field.Edit) || (!edit && holds(field.Display));
        }
    }
}
