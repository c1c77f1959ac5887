/*
 * Adds every user in one delimited list to every group in another, on the root web of the site
 * collection at SiteUrl, and creates any group or site user that does not exist yet. ExecuteBody
 * splits Users and Groups with Splitter, then walks groups in the outer loop and users in the
 * inner loop, all under elevated privileges. Each existence check catches SPException from a
 * collection indexer and treats it as "not there yet, create it". A second logger-wrapped step
 * then closes and disposes the SPSite that the first step opened.
 */
using System;
using System.ComponentModel;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.WBWorkflowLogger, WBLogLevel.Verbose, "w3wp.exe")]
    [WBMailLogger("dev.two@company.example", WBLogSource.WBWorkflowLogger, WBLogLevel.Error)]
    [DisplayName("Add Users to Groups")]
    public sealed class WBAddUsersToGroupsActivity : WBFileActivityBase
    {
        /// <summary>
        /// Defaults the separator to a semicolon, so lists such as "a;b" split correctly without
        /// Splitter being set.
        /// </summary>
        public WBAddUsersToGroupsActivity()
        {
            this.Splitter = ";";
        }


        #region Properties
        public static DependencyProperty SiteUrlProperty = DependencyProperty.Register("SiteUrl", typeof(System.String), typeof(WBAddUsersToGroupsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string SiteUrl
        {
            get
            {
                return ((string)(base.GetValue(WBAddUsersToGroupsActivity.SiteUrlProperty)));
            }
            set
            {
                base.SetValue(WBAddUsersToGroupsActivity.SiteUrlProperty, value);
            }
        }
        public static DependencyProperty UsersProperty = DependencyProperty.Register("Users", typeof(System.String), typeof(WBAddUsersToGroupsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string Users
        {
            get
            {
                return ((string)(base.GetValue(WBAddUsersToGroupsActivity.UsersProperty)));
            }
            set
            {
                base.SetValue(WBAddUsersToGroupsActivity.UsersProperty, value);
            }
        }
        public static DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(System.String), typeof(WBAddUsersToGroupsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string Groups
        {
            get
            {
                return ((string)(base.GetValue(WBAddUsersToGroupsActivity.GroupsProperty)));
            }
            set
            {
                base.SetValue(WBAddUsersToGroupsActivity.GroupsProperty, value);
            }
        }
        /// <summary>
        /// One separator serves both Users and Groups, and it is passed to Split inside a string
        /// array, so a multi-character value is matched as a whole.
        /// </summary>
        public static DependencyProperty SplitterProperty = DependencyProperty.Register("Splitter", typeof(System.String), typeof(WBAddUsersToGroupsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string Splitter
        {
            get
            {
                return ((string)(base.GetValue(WBAddUsersToGroupsActivity.SplitterProperty)));
            }
            set
            {
                base.SetValue(WBAddUsersToGroupsActivity.SplitterProperty, value);
            }
        }

        #endregion

        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            // Everything below runs with elevated privileges, so creating groups and users does
            // not depend on the rights of the account running the workflow.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Declared outside both logger delegates so that the second delegate can close
                // whatever site the first one opened.
                SPSite site = null;
                WBLogger.TryCatchMailException(this, delegate()
                {
                    WBLogger.TraceInfo(this, "Started adding users to groups.");
                    WBLogger.TraceInfo(this, "Users: {0}.", Users);
                    WBLogger.TraceInfo(this, "Groups: {0}.", Groups);

                    site = new SPSite(SiteUrl);

                    SPWeb rootWeb = site.RootWeb;

                    // RemoveEmptyEntries drops the blanks left by doubled or trailing separators:
                    // "u1;;u2;" with ";" gives ["u1", "u2"]. Entries are not trimmed, so "u1; u2"
                    // yields " u2" with a leading space.
                    string[] usersArray = Users.Split(new string[] { Splitter }, StringSplitOptions.RemoveEmptyEntries);
                    string[] groupsArray = Groups.Split(new string[] { Splitter }, StringSplitOptions.RemoveEmptyEntries);

                    SPGroup groupToAssing;

                    foreach (string groupName in groupsArray)
                    {
                        // Reset on each pass so that the null check below reflects only this
                        // group.
                        groupToAssing = null;
                        try
                        {
                            //trying to get group
                            groupToAssing = rootWeb.SiteGroups[groupName];
                            WBLogger.TraceInfo(this, "Found existing group \"{0}\".", groupName);
                        }
                        catch (SPException)
                        {
                            // The indexer threw SPException, which this code takes to mean the
                            // group is missing. The group is created with the site owner as both
                            // owner and default member and an empty description, then read back so
                            // groupToAssing holds the stored group. An exception raised here is
                            // not caught inside the loop, so it ends processing of all remaining
                            // groups.
                            WBLogger.TraceInfo(this, "Creating group \"{0}\".", groupName);
                            //group doesn't exist - creating it
                            SPMember siteUser = site.Owner;
                            rootWeb.SiteGroups.Add(groupName, siteUser, site.Owner, String.Empty);
                            rootWeb.Update();

                            groupToAssing = rootWeb.SiteGroups[groupName];
                            WBLogger.TraceInfo(this, "New group \"{0}\" created.", groupName);
                        }

                        if (groupToAssing != null)
                        {
                            foreach (string userName in usersArray)
                            {
                                SPUser user;
                                try
                                {
                                    user = null;
                                    //trying to get user
                                    try
                                    {
                                        user = rootWeb.SiteUsers[userName];
                                        WBLogger.TraceInfo(this, "Found existing user \"{0}\".", userName);
                                    }
                                    catch(SPException)
                                    {
                                        WBLogger.TraceInfo(this, "Creating user \"{0}\".", userName);
                                        //user doesn't exist - creating it
                                        rootWeb.SiteUsers.Add(userName, String.Empty, userName.Substring(userName.IndexOf(@"\") + 1), String.Empty);
                                        rootWeb.Update();

                                        user = rootWeb.SiteUsers[userName];
                                        WBLogger.TraceInfo(this, "New user \"{0}\" created.", userName);
                                    }
                                    // Membership is tested the same way. An SPException from the
                                    // group's Users indexer means the user is not a member yet, so
                                    // Add runs only for users missing from the group, using
                                    // details from the site user found or created above.
                                    try
                                    {
                                        SPUser temp = groupToAssing.Users[userName];
                                        WBLogger.TraceInfo(this, "User \"{0}\" is already a member of group \"{1}\".", userName, groupName);
                                    }
                                    catch (SPException)
                                    {
                                        //assigning user to group
                                        groupToAssing.Users.Add(user.LoginName, user.Email, user.Name, user.Notes);
                                        groupToAssing.Update();
                                        WBLogger.TraceInfo(this, "User \"{0}\" added to group \"{1}\".", userName, groupName);
                                    }
                                }
                                catch
                                {
                                    // Any failure while handling one user is logged here and the
                                    // loop moves on to the next user, so one bad login does not
                                    // stop the rest.
                                    WBLogger.TraceInfo(this, "Failed processing user \"{0}\".", userName);
                                }
                            }
                        }
                        else
                        {
                            // Reached only when the group indexer returned null instead of
                            // throwing.
                            WBLogger.TraceInfo(this, "Failed processing group \"{0}\".", groupName);
                        }
                    }

                    WBLogger.TraceInfo(this, "Detaching root web.");
                    // Saves and closes the root web after all groups are handled; an exception
                    // that escapes the loop skips these lines.
                    rootWeb.Update();
                    rootWeb.Close();
                });

                // Runs as a separate logger-wrapped step, so closing the site is kept apart from
                // the work above; site is still null if new SPSite never succeeded.
                WBLogger.TryCatchMailException(this, delegate()
                {
                    try
                    {
                        if (site != null)
                        {
                            WBLogger.TraceInfo(this, "Detaching site.");
                            // Any exception from Close or Dispose is logged and swallowed by the
                            // catch below.
                            site.Close();
                            site.Dispose();
                            site = null;
                        }
                    }
                    catch
                    {
                        WBLogger.TraceInfo(this, "Detach site failed.");
                    }
                    WBLogger.TraceInfo(this, "Finished adding users to groups.");
                });
            });
            // Returns Closed once the elevated block finishes, so the activity completes within
            // this single call.
            return ActivityExecutionStatus.Closed;
        }
    }
}
