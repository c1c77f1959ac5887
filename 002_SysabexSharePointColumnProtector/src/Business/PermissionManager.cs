/*
 * Moves the list's stored SCP configuration in and out as XML and decides whether a user matches a
 * role assignment. Export streams the stored file to the browser as a download. Import
 * deserializes an uploaded file and applies it only when its list identifier matches the current
 * configuration. The role check runs in this order: login name, then the group test in
 * RoleAssignment.Exist, then SharePoint group members, then group names from the Windows identity
 * or from a directory lookup by SID. The fetched group names and directory principal come back
 * through out parameters so callers can pass them in on later calls instead of looking them up
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.IO;
using Sysabex.SharePointColumnProtectorPro.Common;
using Microsoft.SharePoint.WebControls;
using System.Xml.Serialization;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    /// <summary>
    /// Class handles all operations related with configuration.
    /// </summary>
    public class PermissionManager
    {
        /// <summary>
        /// One static logger shared by every method. Each failure path logs through it instead of
        /// throwing.
        /// </summary>
        private static SCPLogger s_logger = new SCPLogger("PermissionManager");


        /// <summary>
        /// Saves current configuration to file.
        /// </summary>
        /// <param name="ctManager">Content type Manager object for current list.</param>
        /// <param name="page">Page object.</param>
        public static void SaveCurrentConfiguration(ContentTypeManager ctManager, System.Web.UI.Page page)
        {
            try
            {
                // Generating XML for output.
                SPFile xmlFile = ctManager.Web.GetFile(ctManager.FileUrl);

                // When no configuration file is stored, nothing is written and the page continues
                // normally.
                if (xmlFile.Exists)
                {
                    string xmlContents = string.Empty;

                    using (StreamReader strReader = new StreamReader(xmlFile.OpenBinaryStream(SPOpenBinaryOptions.Unprotected)))
                    {
                        xmlContents = strReader.ReadToEnd();
                    }

                    // Clears anything already buffered and streams the file unbuffered, and the
                    // content-disposition header makes the browser save it as
                    // ContentTypeCollection.xml.
                    page.Response.Buffer = false;
                    page.Response.ClearHeaders();
                    page.Response.Clear();
                    page.Response.AddHeader("content-disposition", "attachment;filename=\"ContentTypeCollection.xml\"");
                    page.Response.Charset = "";
                    page.Response.Cache.SetCacheability(System.Web.HttpCacheability.Private);
                    page.Response.ContentType = "text/xml";
                    // Header text is encoded with the web locale's ANSI code page, while the XML
                    // body is sent as UTF-8.
                    page.Response.HeaderEncoding = System.Text.Encoding.GetEncoding(ctManager.Web.Locale.TextInfo.ANSICodePage);
                    page.Response.ContentEncoding = System.Text.Encoding.UTF8;
                    page.Response.Write(xmlContents);
                    // Ends the response so that no page markup is appended after the XML.
                    page.Response.End();
                }


            }
            catch (Exception ex)
            {
                s_logger.Unexpected("Get Current Configuration error: ", ex);

            }

        }



        /// <summary>
        /// Loads configuration from given stream and sets it to file.
        /// </summary>
        /// <param name="ctManager">Content type Manager object for current list.</param>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public static bool LoadConfiguration(ContentTypeManager ctManager, Stream stream)
        {
            bool loaded = false;

            try
            {
                // Getting config structure from stream.
                ContentTypeConfiguration newConfiguration = ContentTypeManager.Deserialize(stream);

                // Reading current configuration.
                ctManager.LoadConfiguration();

                // Checking if content type list identifiers are equal.
                if (newConfiguration.List == ctManager.ContentTypeConfiguration.List)
                {
                    // A file from another list is rejected and the current configuration stays
                    // untouched. On a match, the new configuration replaces the old one, is
                    // synchronized, and is then read back into ctManager.
                    ctManager.ContentTypeConfiguration = newConfiguration;
                    ctManager.Synchronize(true);
                    ctManager.LoadConfiguration();

                    loaded = true;
                }
                else
                {
                    s_logger.Medium("Loading SCP configuration error: Configuration file is not compatible with current list.");
                }
            }
            catch (Exception ex)
            {
                s_logger.Unexpected("Loading SCP configuration error", ex);
            }
            return loaded;
        }


        /// <summary>
        /// Gets list permissions.
        /// </summary>
        /// <param name="list">List object.</param>
        /// <returns>Generic list of RoleAssigment</returns>
        public static List<RoleAssignment> GetListPermissions(SPList list)
        {
            // Returns an empty list, never null, when the list has no role assignments.
            List<RoleAssignment> roles = new List<RoleAssignment>();

            if (list.RoleAssignments != null && list.RoleAssignments.Count > 0)
            {
                foreach (SPRoleAssignment ra in list.RoleAssignments)
                {
                    roles.Add(new RoleAssignment(ra));
                }
            }

            return roles;
        }




        /// <summary>
        /// Checks is user is in role.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <param name="user">The user.</param>
        /// <returns>true if user is in role.</returns>
		public static bool CheckIfUserIsInRole(RoleAssignment role, SPUser user, SPGroupCollection spGroupCollection, List<string> principalGroups, UserPrincipal currentPrincipal,
			out List<string> principalGroups1, out UserPrincipal currentPrincipal1)
        {
			// Both outs stay null unless a nested call performed the group lookup.
			principalGroups1 = null;
			currentPrincipal1 = null;

			// Checks if user is the one that is being checked.
            if (string.Compare(role.LoginName, user.LoginName, true) == 0)
            {
                return true;
            }

            bool isgroup = false;
            SPGroup roleGroup = null;


            // Checks if permissions object is a group
            if (RoleAssignment.Exist(spGroupCollection, role, user, out isgroup, out roleGroup))
            {
                // Domain group
                return true;
            }

            // Exist reports isgroup and roleGroup even when it returns false. A SharePoint group
            // with a null or empty user collection never matches.
            if (isgroup)
            {
                // SharePoint group				
                if (roleGroup.Users != null && roleGroup.Users.Count > 0)
                {
                    foreach (SPUser u in roleGroup.Users)
                    {
                        // Each member's login is treated as a group name and checked against the
                        // current user.
                        if (CheckUserInformationWithGroupName(user, u.LoginName, principalGroups, currentPrincipal, out principalGroups1, out currentPrincipal1))
                        {
                            // Ergo: User object exists in User information list, but is not a group
                            return true;
                        }
						else
						{
							// Keeps the first list that was fetched, so later members reuse it
							// instead of querying again.
							if (principalGroups1 != null && principalGroups == null)
							{
								principalGroups = principalGroups1;
								currentPrincipal = currentPrincipal1;
							}
						}
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // SharePoint user
                return CheckUserInformationWithGroupName(user, role.LoginName, principalGroups, currentPrincipal, out principalGroups1, out currentPrincipal1);
            }
        }

		/// <summary>
		/// Takes one of two paths depending on whether the request carries a user. It tries
		/// IsInRole and a name comparison when one is present, and a directory membership test on
		/// the resolved principal when none is. Any exception, including one raised because no
		/// HttpContext exists, is logged and yields false.
		/// </summary>
		private static bool CheckUserInformationWithGroupName(SPUser user, string groupName, List<string> principalGroups, UserPrincipal currentPrincipal, 
			out List<string> tempPrincipalGroups1, out UserPrincipal tempCurrentPrincipal)
		{
			tempPrincipalGroups1 = null;
			tempCurrentPrincipal = null;

			try
			{
				if (System.Web.HttpContext.Current.User != null)
				{
					if (System.Web.HttpContext.Current.User.IsInRole(groupName))
					{
						return true;
					}

					// Group names are fetched only when the caller supplied none, and the outs
					// hand them back so the caller can pass them in on later calls.
					if (principalGroups == null)
					{
						principalGroups = GetPrincipalPermissionGroups(principalGroups, user, out currentPrincipal);
						tempCurrentPrincipal = currentPrincipal;
						tempPrincipalGroups1 = principalGroups;
					}

					if (principalGroups != null && principalGroups.Count > 0)
					{
						if (CheckUserInformationWithGroupName(groupName, principalGroups))
						{
							return true;
						}
					}
				}
				else
				{
					if (user != null)
					{
						if (principalGroups == null)
						{
							principalGroups = GetPrincipalPermissionGroups(principalGroups, user, out currentPrincipal);
							tempCurrentPrincipal = currentPrincipal;
							tempPrincipalGroups1 = principalGroups;
						}

						// Without a resolved directory principal, this path cannot match.
						if (null != currentPrincipal && principalGroups != null && principalGroups.Count > 0)
						{						
							if (CheckUserInformationWithGroupName(currentPrincipal, groupName, principalGroups))
							{
								return true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				s_logger.Unexpected("Check user IsInRole() exception", e);

			}
			return false;
		}


        /// <summary>
        /// Gets the principal permission groups. Returns the names of the groups the user belongs to and,
        /// when the user is resolved from the directory, the matching principal.
        /// </summary>
        /// <param name="principalGroups">The principal groups.</param>
        /// <param name="user">The user.</param>
        /// <param name="tempu">The tempu.</param>
        /// <returns></returns>
		public static List<string> GetPrincipalPermissionGroups(List<string> principalGroups, SPUser user, out UserPrincipal tempu)
        {
			tempu = null;
			// The incoming list is never read. A new list is built on every call, and tempu is set
			// only on the branch without a request user.
			principalGroups = new List<string>();

			if (System.Web.HttpContext.Current.User != null)
			{
				if (System.Web.HttpContext.Current.User != null)
				{
					try
					{
						// If the identity is not a WindowsIdentity, wi is null and the exception
						// is swallowed, so the list holds only what was added before the failure.
						WindowsIdentity wi = System.Web.HttpContext.Current.User.Identity as WindowsIdentity;
						IdentityReferenceCollection irc = wi.Groups;

						foreach (IdentityReference ir in irc)
						{
							// Translation yields names of the form "DOMAIN\name", matching the
							// format used by the comparisons.
							string accountName = ir.Translate(typeof(NTAccount)).Value;
							principalGroups.Add(accountName);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			else
			{
				if (user != null)
				{
					// SharePoint group names are added first. The directory search that follows
					// tries the domain, then the machine, then the application directory, and
					// stops at the first store where the SID resolves.
					for (int j = 0; j < user.Groups.Count; j++)
					{
						principalGroups.Add(user.Groups[j].Name);
					}

					// Looking for User on domain
					try
					{
						PrincipalContext currentContext = new PrincipalContext(ContextType.Domain);

						tempu = UserPrincipal.FindByIdentity(currentContext, IdentityType.Sid, user.Sid);
						// A context that found nothing is disposed at once. The one that found the
						// user stays open until the group reads below are done.
						if (tempu == null) currentContext.Dispose();
					}
					catch
					{
					}
					// Looking for User on machine
					if (tempu == null)
					{
						try
						{
							PrincipalContext currentContext = new PrincipalContext(ContextType.Machine);

							tempu = UserPrincipal.FindByIdentity(currentContext, IdentityType.Sid, user.Sid);
							if (tempu == null) currentContext.Dispose();
						}
						catch
						{
						}
					}
					// Application Directory
					if (tempu == null)
					{
						try
						{
							PrincipalContext currentContext = new PrincipalContext(ContextType.ApplicationDirectory);

							tempu = UserPrincipal.FindByIdentity(currentContext, IdentityType.Sid, user.Sid);
							if (tempu == null) currentContext.Dispose();
						}
						catch
						{
						}
					}


					if (tempu != null)
					{
						// Authorization groups and direct groups are merged. A name already
						// present is skipped, but only on an exact, case-sensitive match.
						PrincipalSearchResult<Principal> gps = tempu.GetAuthorizationGroups();

						if (gps != null)
						{
							foreach (GroupPrincipal g in gps)
							{
								if ( ! principalGroups.Contains(g.Sid.Translate(typeof(NTAccount)).Value)) 
								{ 
									principalGroups.Add(g.Sid.Translate(typeof(NTAccount)).Value); 
								}
							}
						}


						gps = tempu.GetGroups();

						if (gps != null)
						{
							foreach (GroupPrincipal g in gps)
							{
								if ( ! principalGroups.Contains(g.Sid.Translate(typeof(NTAccount)).Value)) 
								{ 
									principalGroups.Add(g.Sid.Translate(typeof(NTAccount)).Value); 
								}
							}
						}
						// The returned principal's context is disposed here. Later membership
						// tests therefore open their own contexts.
						tempu.Context.Dispose();
					}
				}
			}

			return principalGroups;	
        }



        /// <summary>
        /// Checks the user information with group name.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="principalGroups">The principal groups.</param>
        /// <returns>true if user is in group</returns>
		private static bool CheckUserInformationWithGroupName(UserPrincipal principal, string groupName, List<string> principalGroups)
		{
			// Splits a login into domain and name. "CONTOSO\Sales" gives domain "CONTOSO" and
			// login "Sales", "Sales" gives login "Sales", and "a\b\c" has three parts so only
			// login "a" is set.
			string[] loginStringArray = new string[] { "\\" };
			string[] loginNameElements = groupName.Split(loginStringArray, StringSplitOptions.None);
			string domain = string.Empty;
			string login = string.Empty;

			if (loginNameElements.Length == 2)
			{
				domain = loginNameElements[0];
				login = loginNameElements[1];
			}
			else
			{
				login = loginNameElements[0];
			}

			bool result = false;

			try
			{
 				// Membership is tested against the domain, the machine and, by user principal
 				// name, the application directory in turn. Any exception counts as not a member.
 				using (PrincipalContext currentContext = new PrincipalContext(ContextType.Domain, domain))
				{
					result = principal.IsMemberOf(currentContext, IdentityType.Name, login);
				}
			}
			catch
			{
				result = false;
			}

			if ( ! result)
			{
				try
				{
					using (PrincipalContext currentContext = new PrincipalContext(ContextType.Machine, domain))
					{
						result = principal.IsMemberOf(currentContext, IdentityType.Name, login);
					}
				}
				catch
				{
					result = false;
				}
			}

			if ( ! result)
			{
				try
				{
					using (PrincipalContext currentContext = new PrincipalContext(ContextType.ApplicationDirectory, domain))
					{
						result = principal.IsMemberOf(currentContext, IdentityType.UserPrincipalName, login);
					}
				}
				catch
				{
					result = false;
				}
			}

			if (!result)
			{
				// As a fallback, the full group name is compared without regard to case against
				// the names collected earlier.
				foreach (string principalGroup in principalGroups)
				{
					if (principalGroup.ToLower().Equals(groupName.ToLower()))
					{
						result = true;
						break;
					}
				}
			}


			if (result)
			{
				s_logger.Verbose("User '{0}' is a memeber of  '{1}'", principal.Sid.Translate(typeof(NTAccount)).Value, groupName);
			}
			else
			{
				string groups = string.Empty;

				for (int j = 0; j < principalGroups.Count; j++)
				{
					groups += principalGroups[j] + ";";
				}

				s_logger.Verbose("Group '{0}' not found in principal groups: {1} ", groupName, groups);
			}

			return result;
		}


		/// <summary>
		/// A plain case-insensitive name comparison. An entry that throws, such as a null one, is
		/// skipped.
		/// </summary>
		private static bool CheckUserInformationWithGroupName(string nTAccount, List<string> principalGroups)
		{
			foreach (string group in principalGroups)
			{
				try
				{
					if (group.ToLower().Equals(nTAccount.ToLower()))
					{
						return true;
					}
				}
				catch
				{
				}
			}
			return false;
		}






    }


}
