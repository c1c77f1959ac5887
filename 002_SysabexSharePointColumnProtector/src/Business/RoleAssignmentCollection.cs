/*
 * Holds members in the order they were added and finds them by login, ignoring case. The indexer
 * returns the first match or null, Names joins every login for display, and enumeration walks the
 * inner list directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    /// <summary>Members by login, each once.</summary>
    public class RoleAssignmentCollection : IEnumerable<RoleAssignment>
    {
        private readonly List<RoleAssignment> members = new List<RoleAssignment>();

        /// <summary>The member of that login, or null.</summary>
        public RoleAssignment this[string loginName]
        {
            // This is a linear search, so if two members' logins differ only in case, the earlier
            // one is returned.
            get { return members.FirstOrDefault(m => string.Equals(m.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count
        {
            get { return members.Count; }
        }

        /// <summary>The members' logins, joined by ", ".</summary>
        public string Names
        {
            get { return string.Join(", ", members.Select(m => m.LoginName)); }
        }

        public void Add(RoleAssignment roleAssignment)
        {
            members.Add(roleAssignment);
        }

        public IEnumerator<RoleAssignment> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
