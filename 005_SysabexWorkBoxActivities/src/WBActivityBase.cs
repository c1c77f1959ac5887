/*
 * Base activity that fixes the execution order for WorkBox activities. Execute is sealed and
 * always runs BeforeExecute, then the overridable ExecuteBody, then AfterExecute, then a trace
 * entry, and returns the status ExecuteBody produced. BeforeExecute takes a markup snapshot
 * through SnapshotHelper, so every run adds one entry to Snapshots before the body does any work.
 * The five double-underscore dependency properties carry the list, item, context, activation
 * parameters and workflow id, and SnapshotHelper reads the activation parameters when it builds
 * PermanentState.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Activities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;
namespace Sysabex.WorkBox.Activities
{
    public class WBActivityBase : Activity, WBIActivity
    {
        #region Dependency properties

        public static DependencyProperty __ListProperty =
          DependencyProperty.Register("__List", typeof(string), typeof(WBActivityBase));
        /// <summary>
        /// PropertyMetadata makes -1 the default, so __ItemId reads -1 until a value is bound or
        /// assigned.
        /// </summary>
        public static DependencyProperty __ItemIdProperty =
            DependencyProperty.Register("__ItemId", typeof(int), typeof(WBActivityBase), new PropertyMetadata(-1));

        public static DependencyProperty __ContextProperty =
            DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(WBActivityBase));

        public static DependencyProperty __InitParamsProperty =
           DependencyProperty.Register("__InitParams", typeof(SPWorkflowActivationProperties),
           typeof(WBActivityBase));

        public static DependencyProperty __WorkflowIdProperty =
            DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(WBActivityBase));

        #endregion Dependency properties


        #region IWBActivity members

        /// <summary>
        /// __List
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public string __List
        {
            get { return (string)GetValue(__ListProperty); }
            set { SetValue(__ListProperty, value); }
        }

        /// <summary>
        /// __ItemId
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public int __ItemId
        {
            get
            {
                return ((int)(GetValue(__ItemIdProperty)));
            }
            set
            {
                SetValue(__ItemIdProperty, value);
            }
        }


        /// <summary>
        /// __Context
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public WorkflowContext __Context
        {
            get { return ((WorkflowContext)(GetValue(__ContextProperty))); }
            set { SetValue(__ContextProperty, value); }
        }

        /// <summary>
        /// __InitParams
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public SPWorkflowActivationProperties __InitParams
        {
            get { return ((SPWorkflowActivationProperties)(GetValue(__InitParamsProperty))); }
            set { SetValue(__InitParamsProperty, value); }
        }

        /// <summary>
        /// __WorkflowId
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public Guid __WorkflowId
        {
            get { return ((Guid)(GetValue(__WorkflowIdProperty))); }
            set { SetValue(__WorkflowIdProperty, value); }
        }
        #endregion

        #region Snapshot support

        /// <summary>
        /// A plain field, not a dependency property. It is created on first access and holds the
        /// strings that CreateSnapshot adds.
        /// </summary>
        private List<string> _Snapshots;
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
        /// Recomputed on every read, and null while __InitParams is unset, because
        /// GetPermanentState returns null in that case.
        /// </summary>
        public string PermanentState 
        {
            get
            {
                return SnapshotHelper.GetPermanentState(this);
            }
        }

        public string CreateSnapshot()
        {
            return SnapshotHelper.CreateSnapshot(this);
        }
        #endregion
        /// <summary>
        /// Execution core code of this activity
        /// </summary>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        protected virtual ActivityExecutionStatus ExecuteBody(ActivityExecutionContext executionContext)
        {
            // Subclasses override this with their work. The default closes at once, so an activity
            // without an override only snapshots and traces.
            return ActivityExecutionStatus.Closed;
        }
        /// <summary>
        /// Code to executed before execute body
        /// </summary>
        /// <param name="executionContext"></param>
        protected void BeforeExecute(ActivityExecutionContext executionContext)
        {
            // Runs before ExecuteBody, so the snapshot records the property values as they stand
            // on entry, before the body changes them.
            CreateSnapshot();
        }
        /// <summary>
        /// Code to be executed after body execution
        /// </summary>
        /// <param name="executionContext"></param>
        protected void AfterExecute(ActivityExecutionContext executionContext)
        {
        }
        /// <summary>
        /// Overriden execution of Activity class
        /// </summary>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        protected sealed override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // This initial value is always overwritten by the result of ExecuteBody.
            ActivityExecutionStatus executionStatus = ActivityExecutionStatus.Closed;
            BeforeExecute(executionContext);
            // An exception from ExecuteBody leaves Execute before AfterExecute and the closing
            // trace run.
            executionStatus = ExecuteBody(executionContext);
            AfterExecute(executionContext);

            // The trace call is wrapped in WBLogger.TryCatchMailException, with this activity as
            // the sender.
            WBLogger.TryCatchMailException(this, () =>
            {
                WBLogger.TraceInfo(this, "Closing activity.");
            });           
            // A status of Executing from ExecuteBody is passed through unchanged, and the activity
            // then stays open rather than closing here.
            return executionStatus;
        }
    }
}
