/*
 * Base for activities that grant SharePoint role definitions to users or groups on a list item, a
 * list or a web. Logins and Roles are single strings split by Splitter, which defaults to ";".
 * GrantRolesForLogins first breaks role inheritance, copying the current assignments, and
 * optionally clears them. It then adds one role assignment for each login and role pair and saves
 * through TryUpdate. TryUpdate calls the element's parameterless Update by reflection, so all
 * three element types share one path.
 */
using Sysabex.WorkBox.Common;
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

namespace Sysabex.WorkBox.Activities
{
    public class WBSetElementPermissionsActivityBase : WBActivityBase
    {

        
        /// <summary>
        /// Each entry, split on Splitter, is resolved first as a user and then as a site group.
        /// </summary>
        public static DependencyProperty LoginsProperty = DependencyProperty.Register("Logins", typeof(string), typeof(WBSetElementPermissionsActivityBase));
        [ValidationOption(ValidationOption.Required)]
        public string Logins
        {
            get { return (string)GetValue(LoginsProperty); }
            set { SetValue(LoginsProperty, value); }
        }
        
        

        /// <summary>
        /// Role definition names, looked up by name in the web's RoleDefinitions.
        /// </summary>
        public static DependencyProperty RolesProperty = DependencyProperty.Register("Roles", typeof(string), typeof(WBSetElementPermissionsActivityBase));
        [ValidationOption(ValidationOption.Required)]
        public string Roles
        {
            get { return (string)GetValue(RolesProperty); }
            set { SetValue(RolesProperty, value); }
        }


        public static DependencyProperty SplitterProperty = DependencyProperty.Register("Splitter", typeof(string), typeof(WBSetElementPermissionsActivityBase));
        [ValidationOption(ValidationOption.Required)]
        public string Splitter
        {
            get { return (string)GetValue(SplitterProperty); }
            set { SetValue(SplitterProperty, value); }
        }

        public WBSetElementPermissionsActivityBase()
            : base()
        {
            // Sets the default separator at construction time; a value bound by the workflow
            // replaces it.
            this.Splitter = ";";
        }

        /// <summary>
        /// When false, every assignment left after inheritance is broken is removed, so only the
        /// new grants remain.
        /// </summary>
        public static DependencyProperty SaveExistingPermissionsProperty = DependencyProperty.Register("SaveExistingPermissions", typeof(bool), typeof(WBSetElementPermissionsActivityBase));
        [ValidationOption(ValidationOption.Required)]
        public bool SaveExistingPermissions
        {
            get { return (bool)GetValue(SaveExistingPermissionsProperty); }
            set { SetValue(SaveExistingPermissionsProperty, value); }
        }

        /// <summary>
        /// A failure is logged with the element's Title, which is also read by reflection, and is
        /// not rethrown to the caller.
        /// </summary>
        protected void TryUpdate(object item)
        {
            try
            {
                item.GetType().GetMethod("Update", new Type[] { }).Invoke(item, null);
            }
            catch
            {
                var Title = item.GetType().GetProperty("Title").GetValue(item, null).ToString();
                WBLogger.TraceInfo(this, "Element \"{0}\" update failed.", Title);
            }
        }

        /// <summary>
        /// Example: Logins "u1;u2" and Roles "Read;Contribute" produce four role assignments, one
        /// for each login and role pair.
        /// </summary>
        protected void GrantRolesForLogins(object item)
        {
            SPWeb web = null;
            SPRoleAssignmentCollection raca = null;
            if (item is SPListItem)
            {
                var itm = (SPListItem)item;
                // Passing true copies the inherited assignments onto the element, and these are
                // what SaveExistingPermissions keeps.
                itm.BreakRoleInheritance(true);

                web = itm.ParentList.ParentWeb;
                raca = itm.RoleAssignments;
            }

            if (item is SPList)
            {
                var itm = (SPList)item;
                itm.BreakRoleInheritance(true);

                web = itm.ParentWeb;
                raca = itm.RoleAssignments;
            }

            if (item is SPWeb)
            {
                web = (SPWeb)item;
                // Inheritance is broken only when the web has a parent web.
                if (web.ParentWeb != null)
                    web.BreakRoleInheritance(true);
                raca = web.RoleAssignments;
            }

            if (!this.SaveExistingPermissions)
            {
                // Keeps removing the assignment at index 0 until the collection is empty.
                while (raca.Count > 0)
                {
                    raca.Remove(0);
                }
            }
            WBLogger.TraceInfo(this, "Logins: {0}.", this.Logins);
            WBLogger.TraceInfo(this, "Roles: {0}.", this.Roles);

            // RemoveEmptyEntries drops blanks, so "a;;b;" yields two logins.
            string[] sLogins = this.Logins.Split(new[] { this.Splitter }, StringSplitOptions.RemoveEmptyEntries);
            string[] sRoles = this.Roles.Split(new[] { this.Splitter }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string login in sLogins)
            {
                WBLogger.TraceInfo(this, "Processing login \"{0}\".", login);
                foreach (string role in sRoles)
                {
                    WBLogger.TraceInfo(this, "Processing role \"{0}\".", role);
                    SPRoleDefinition sprd = null;
                    try
                    {
                        // A role name the web does not define throws here. The failure is logged
                        // and only that role is skipped for this login.
                        sprd = web.RoleDefinitions[role];
                    }
                    catch
                    {
                        WBLogger.TraceInfo(this, "Failed processing role \"{0}\".", role);
                        continue;
                    }
                    SPRoleAssignment sproa = null;

                    try
                    {
                        if (sproa == null)
                        {
                            // EnsureUser resolves the login as a user. An SPException leaves sproa
                            // null, which lets the site group lookup below try the same name.
                            var user = web.EnsureUser(login);
                            sproa = new SPRoleAssignment(user);
                        }
                    }
                    catch (SPException) { }

                    try
                    {
                        if (sproa == null)
                        {
                            var group = web.SiteGroups[login];
                            sproa = new SPRoleAssignment(group);
                        }
                    }
                    catch (SPException) { }

                    if (sproa != null)
                    {
                        // The role binding is attached before the assignment is added to the
                        // element's collection.
                        sproa.RoleDefinitionBindings.Add(sprd);
                        raca.Add(sproa);
                    }
                    else
                    {
                        // When neither a user nor a group matches, the element is still saved and
                        // the miss is logged before the next role is tried.
                        TryUpdate(item);
                        WBLogger.TraceInfo(this, "User or group \"{0}\" seems not to be found.", login);
                    }
                }
            }

            // This final save applies all the assignments added above.
            TryUpdate(item);
            // The web, reached through a list or item or passed in directly, is the caller's, and
            // the caller closes it.
        }

    }
}
