using System.Linq;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    /// <summary>The members holding one right (Edit, Display or Deny) on a column.</summary>
    public class Permission
    {
        public Permission()
        {
        }

        public Permission(RoleAssignment[] members)
        {
            Members = members;
        }

        /// <summary>The members of the list's (or web's) role assignments.</summary>
        public Permission(SPRoleAssignmentCollection roleAssignments)
        {
            Members = roleAssignments.Cast<SPRoleAssignment>().Select(a => new RoleAssignment(a)).ToArray();
        }

        [XmlElement("Member")]
        public RoleAssignment[] Members { get; set; }
    }
}
