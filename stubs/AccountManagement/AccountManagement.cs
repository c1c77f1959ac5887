// Stand-in for Active Directory's System.DirectoryServices.AccountManagement: the directory is the
// farm file's accounts (Account: Login, Name, Email, Sid) and domain groups (DomainGroup: Name, Sid,
// with Member Login children), read from the file SP_FARM names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine, Domain, ApplicationDirectory }

    public enum IdentityType { SamAccountName, Name, UserPrincipalName, DistinguishedName, Sid, Guid }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
            : this(contextType, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            Name = name;
        }

        public ContextType ContextType { get; private set; }

        public string Name { get; private set; }

        internal static XElement Directory
        {
            get { return XDocument.Load(Environment.GetEnvironmentVariable("SP_FARM") ?? "stubs/farm.xml").Root; }
        }

        public void Dispose()
        {
        }
    }

    public abstract class Principal
    {
        internal XElement Element;

        public string Name
        {
            get { return (string)Element.Attribute("Name"); }
        }

        public string SamAccountName
        {
            get { return ((string)Element.Attribute("Login") ?? Name).Split('\\').Last(); }
        }

        public SecurityIdentifier Sid
        {
            get { return new SecurityIdentifier((string)Element.Attribute("Sid")); }
        }

        public PrincipalContext Context { get; internal set; }
    }

    public class GroupPrincipal : Principal
    {
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private readonly List<T> found;

        internal PrincipalSearchResult(IEnumerable<T> found)
        {
            this.found = found.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return found.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UserPrincipal : Principal
    {
        /// <summary>The account of that identity (Sid, or login for the others), or null.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            string attribute = identityType == IdentityType.Sid ? "Sid" : "Login";
            XElement account = PrincipalContext.Directory.Elements("Account").FirstOrDefault(a => string.Equals((string)a.Attribute(attribute), identityValue, StringComparison.OrdinalIgnoreCase));
            return account == null ? null : new UserPrincipal { Element = account, Context = context };
        }

        public PrincipalSearchResult<Principal> GetGroups()
        {
            string login = (string)Element.Attribute("Login");
            return new PrincipalSearchResult<Principal>(Element.Parent.Elements("DomainGroup")
                .Where(g => g.Elements("Member").Any(m => string.Equals((string)m.Attribute("Login"), login, StringComparison.OrdinalIgnoreCase)))
                .Select(g => new GroupPrincipal { Element = g }));
        }

        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            // This stub gives the same groups as GetGroups, with no nested groups. The library's
            // GetAuthorizationGroups expands nested security groups.
            return GetGroups();
        }

        /// <summary>Whether the user is a member of the domain group of that name.</summary>
        public bool IsMemberOf(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            // This stub ignores context and identityType and just compares each domain group's
            // name with identityValue, ignoring case. The library resolves the group by the given
            // identity type in that context.
            return GetGroups().Any(g => string.Equals(g.Name, identityValue, StringComparison.OrdinalIgnoreCase));
        }
    }
}
