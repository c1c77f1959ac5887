/*
 * Grants roles on the SharePoint list whose URL is in ListUrl, running with elevated privileges.
 * ExecuteBody opens the site and the web, resolves the list and passes it to GrantRolesForLogins.
 * The grant, the failure trace, and the closing of the web and of the site each run in a separate
 * WBLogger.TryCatchMailException call. The closing steps run after the grant block returns,
 * whatever flag it returned.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using Sysabex.WorkBox.Common;
using Microsoft.SharePoint;

namespace Sysabex.WorkBox.Activities
{
    [WBMailLogger("workflow.notices@mail.example", WBLogSource.SESSION, WBLogLevel.Error)]
    [WBSharePointLogger(WBLogSource.SESSION, WBLogLevel.Information, "w3wp.exe")]
    [DisplayName("Set List Permissions")]
    public sealed class WBSetListPermissionsActivity : WBSetElementPermissionsActivityBase
    {
        private static readonly Type t = typeof(WBSetListPermissionsActivity);

        public WBSetListPermissionsActivity()
        {
        }

        /// <summary>
        /// Registered against t, which static initialisers in textual order have already set.
        /// </summary>
        public static DependencyProperty ListUrlProperty = DependencyProperty.Register("ListUrl", typeof(string), t);

        [ValidationOption(ValidationOption.Required)]
        public string ListUrl
        {
            get { return ((string)(GetValue(ListUrlProperty))); }
            set { SetValue(ListUrlProperty, value);}
        }

        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                // Declared outside the first block so the cleanup blocks can close whatever was
                // opened; either may still be null if opening failed.
                SPSite site = null;
                SPWeb web = null;

                bool done = WBLogger.TryCatchMailException(this, delegate
                {
                    WBLogger.TraceInfo(this, "Started setting list permissions.");

                    WBLogger.TraceInfo(this, "List url: {0}.", ListUrl);

                    WBLogger.TraceInfo(this, "Opening site.");
                    site = new SPSite(ListUrl);

                    WBLogger.TraceInfo(this, "Opening web.");
                    web = site.OpenWeb();

                    SPList list = web.GetList(ListUrl);

                    GrantRolesForLogins(list);
                });

                if (!done)
                {
                    WBLogger.TryCatchMailException(this, delegate
                    {
                        WBLogger.TraceInfo(this, "Failed setting list permissions.");
                    });
                }

                WBLogger.TryCatchMailException(this, delegate
                {
                    if (web != null)
                    {
                        // The web is closed first, then the site is closed and disposed, and both
                        // references are cleared.
                        web.Close();
                        web = null;
                        WBLogger.TraceInfo(this, "Web closed.");
                    }
                });

                WBLogger.TryCatchMailException(this, delegate
                {
                    if (site != null)
                    {
                        site.Close();
                        site.Dispose();
                        site = null;
                        WBLogger.TraceInfo(this, "Site closed.");
                        // This finishing trace is written only when a site was opened, so a
                        // failure in the SPSite constructor ends without it.
                        WBLogger.TraceInfo(this, "Finished setting list permissions.");
                    }
                });
            });

            return ActivityExecutionStatus.Closed;
        }
    }
}
