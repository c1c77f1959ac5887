/*
 * Workflow activity that opens the web at WebUrl under elevated privileges and passes it to
 * GrantRolesForLogins from WBSetElementPermissionsActivityBase. Opening the web and granting roles
 * run in one guarded call, and a failure is logged in a second one. The web and the site are
 * closed in separate guarded calls, so a failure while closing one still lets the other be
 * released.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;

namespace Sysabex.WorkBox.Activities
{
	[WBSharePointLogger(WBLogSource.Activity, WBLogLevel.Medium, "w3wp.exe")]
	[WBMailLoggerAttribute("activity.owner3@mail.example", WBLogSource.Activity)]
	[DisplayName("Set Web Permissions")]
	public sealed class WBSetWebPermissionsActivity : WBSetElementPermissionsActivityBase
	{
		public WBSetWebPermissionsActivity()
		{
		}

        public static DependencyProperty WebUrlProperty = DependencyProperty.Register("WebUrl", typeof(string), typeof(WBSetWebPermissionsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string WebUrl
        {
            get
            {
                return ((string)(base.GetValue(WebUrlProperty)));
            }
            set
            {
                base.SetValue(WebUrlProperty, value);
            }
        }

		protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
		{
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				// site and web are declared outside the guarded delegate so the clean-up below can
				// close whatever was opened before a failure. For example, the site is still
				// closed if it opened and OpenWeb then threw.
				SPSite site = null;
				SPWeb web = null;

				if (!WBLogger.TryCatchMailException(this, delegate()
				{
					WBLogger.TraceInfo(this, "Started setting web permissions.");
					WBLogger.TraceInfo(this, "Web url: {0}.", this.WebUrl);
					WBLogger.TraceInfo(this, "Opening site.");
					site = new SPSite(this.WebUrl);
					WBLogger.TraceInfo(this, "Opening web.");
					web = site.OpenWeb();

					this.GrantRolesForLogins(web);
				}))
				{
					WBLogger.TryCatchMailException(this, delegate()
					{
						WBLogger.TraceInfo(this, "Failed setting web permissions.");
					});
				}

				// clean up
				WBLogger.TryCatchMailException(this, delegate()
				{
					// The web is closed before the site it came from.
					if (web != null)
					{
						web.Close();
						web = null;
						WBLogger.TraceInfo(this, "Web closed.");
					}
				});

				WBLogger.TryCatchMailException(this, delegate()
				{
					if (site != null)
					{
						site.Close();
						site.Dispose();
						site = null;
						WBLogger.TraceInfo(this, "Site closed.");

						WBLogger.TraceInfo(this, "Finished setting list permissions.");
					}
				});
			});

			// Closed is returned even when setting permissions failed; the outcome shows only in
			// the logs.
			return ActivityExecutionStatus.Closed;
		}
	}
}
