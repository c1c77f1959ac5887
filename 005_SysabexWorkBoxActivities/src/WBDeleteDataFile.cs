/*
 * Workflow activity that removes the per-workflow data file from the WorkBoxWorkflows folder of
 * the current web; the file is named after the workflow instance id. Execute opens the site and
 * web by the ids held in __Context under elevated privileges, deletes the file, and returns Closed
 * whether or not the delete succeeded. __Context and __ActivationProperties are the required
 * inputs; Execute reads none of the other bindable properties.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Compiler;
using System.IO;

using Microsoft.SharePoint;

using Sysabex.WorkBox.Common;
using Microsoft.SharePoint.WorkflowActions;
using System.ComponentModel;
using Microsoft.SharePoint.Workflow;

namespace Sysabex.WorkBox.Activities
{
    [DisplayName("Delete Data File")]
    [WBMailLogger(
    "developer.two@vendor.example",
    WBLogSource.Desktop,
    WBLogLevel.Error)]
    [WBSharePointLogger(
        WBLogSource.Desktop,
        WBLogLevel.Debug,
        "w3wp.exe")]
    public sealed class WBDeleteDataFile : Activity, WBIInternalActivity
    {
        private static Type t = typeof(WBDeleteDataFile);

        /// <summary>
        /// Backing field for Snapshots, created lazily by its getter so callers never see null;
        /// later reads return the same list.
        /// </summary>
        private List<string> _Snapshots;

        public WBDeleteDataFile()
        {
        }

        #region WBIActivity methods

        public List<string> Snapshots
        {
            get
            {
                if (_Snapshots == null)
                {
                    _Snapshots = new List<string>();
                }
                return _Snapshots;
            }
        }

        /// <summary>
        /// The snapshot text and PermanentState are produced by SnapshotHelper from this instance;
        /// nothing is cached in this class.
        /// </summary>
        public string CreateSnapshot()
        {
            return SnapshotHelper.CreateSnapshot(this);
        }

        public string PermanentState
        {
            get
            {
                return SnapshotHelper.GetPermanentState(this);
            }
        }
        #endregion

        /// <summary>
        /// Returns Closed in the same call. A failed lookup or delete of the file does not fault
        /// the workflow, because those steps sit inside an empty catch.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
        {
            // The SPSite is constructed inside the elevated delegate from the site id, so it opens
            // with the elevated identity. Objects taken directly from __Context would keep the
            // current user's rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite siteProcessed = new SPSite(__Context.Site.ID))
                {
                    // AllowUnsafeUpdates is turned on for both site and web so the delete and the
                    // folder update are accepted during this request. It is switched off again
                    // before each using block disposes its object.
                    siteProcessed.AllowUnsafeUpdates = true;

                    using (SPWeb webProcessed = siteProcessed.AllWebs[__Context.Web.ID])
                    {
                        webProcessed.AllowUnsafeUpdates = true;

                        // The folder is looked up outside the try block, so an exception here
                        // propagates out of Execute instead of being ignored.
                        SPFolder docLibRoot = webProcessed.Folders["WorkBoxWorkflows"];
                        try
                        {
                            // The file name is the workflow id in the default Guid string form.
                            // Any exception from this lookup, from Delete or from the folder
                            // Update is discarded by the catch below.
                            SPFile fileName = docLibRoot.Files[__ActivationProperties.WorkflowId.ToString()];
                            fileName.Delete();
                            docLibRoot.Update();
                        }
                        catch { }

                        // Reached on success and after a discarded failure alike. If an exception
                        // escapes before the try, these resets are skipped, but the using blocks
                        // still dispose the web and site.
                        webProcessed.AllowUnsafeUpdates = false;
                    }
                    siteProcessed.AllowUnsafeUpdates = false;
                }
            }
            );
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// Required because Execute reads both the Site and the Web ids from this context.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public WorkflowContext __Context
        {
            get
            {
                return ((WorkflowContext)(this.GetValue(__ContextProperty)));
            }
            set
            {
                this.SetValue(__ContextProperty, value);
            }
        }

        /// <summary>
        /// Required because its WorkflowId names the file to delete.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public SPWorkflowActivationProperties __ActivationProperties
        {
            get
            {
                return ((SPWorkflowActivationProperties)(this.GetValue(__ActivationPropertiesProperty)));
            }
            set
            {
                this.SetValue(__ActivationPropertiesProperty, value);
            }
        }

        /// <summary>
        /// Execute reads none of the remaining context properties. __ItemId defaults to -1 when
        /// unbound.
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public string __List
        {
            get
            {
                return ((string)(this.GetValue(__ListProperty)));
            }
            set
            {
                this.SetValue(__ListProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public int __ItemId
        {
            get
            {
                return ((int)(this.GetValue(__ItemIdProperty)));
            }
            set
            {
                this.SetValue(__ItemIdProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public SPWorkflowActivationProperties __InitParams
        {
            get
            {
                return ((SPWorkflowActivationProperties)(this.GetValue(__InitParamsProperty)));
            }
            set
            {
                this.SetValue(__InitParamsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public Guid __WorkflowId
        {
            get
            {
                return ((Guid)(this.GetValue(__WorkflowIdProperty)));
            }
            set
            {
                this.SetValue(__WorkflowIdProperty, value);
            }
        }

        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(WBDeleteDataFile));
        public static DependencyProperty __ActivationPropertiesProperty = DependencyProperty.Register("__ActivationProperties", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(WBDeleteDataFile));
        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), typeof(WBDeleteDataFile));
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), typeof(WBDeleteDataFile), new PropertyMetadata(-1));
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(WBDeleteDataFile));
        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(WBDeleteDataFile));
    }
}
