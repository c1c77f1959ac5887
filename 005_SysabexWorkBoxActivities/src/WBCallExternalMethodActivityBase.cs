/*
 * Defines the base workflow activity that calls ISharePointService.UpdateAllTasks through the
 * workflow external-method mechanism. It also carries optional bindable values for a list, an item
 * id, a workflow context, activation properties and a workflow id. The snapshot members hand the
 * activity to SnapshotHelper. A snapshot is taken just before the external method is invoked, and
 * a trace line is written once it returns. Derived activities put their own work in ExecuteBody,
 * whose default does nothing and reports Closed.
 */
namespace Sysabex.WorkBox.Activities
{
	using Microsoft.SharePoint.Workflow;
	using Microsoft.SharePoint.WorkflowActions;
	using Microsoft.SharePoint;
	using System;
	using System.ComponentModel.Design;
	using System.Management;
	using System.Workflow.Activities;
	using System.Workflow.ComponentModel.Compiler;
	using System.Workflow.ComponentModel;
	using System.Workflow.ComponentModel.Design;
    using Sysabex.WorkBox.Common;
    using System.Collections.Generic;
    using System.Xml.Serialization;

	public class WBCallExternalMethodActivityBase : CallExternalMethodActivity, WBIActivity, WBISnapshotable
	{
        /// <summary>
        /// Any derived activity that keeps these presets calls UpdateAllTasks on
        /// ISharePointService.
        /// </summary>
        public WBCallExternalMethodActivityBase()
        {
            this.InterfaceType = typeof(Microsoft.SharePoint.Workflow.ISharePointService);
            this.MethodName = "UpdateAllTasks";
        }

        /// <summary>
        /// Optional validation lets the designer accept the activity with this left unbound. Unset,
        /// it reads as null.
        /// </summary>
        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase));
        [ValidationOptionAttribute(ValidationOption.Optional)]
        public String __List
        {
            get
            {
                return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__ListProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__ListProperty, value);
            }
        }

        /// <summary>
        /// The PropertyMetadata default makes an unbound item id read as -1 rather than 0.
        /// </summary>
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), typeof(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase), new System.Workflow.ComponentModel.PropertyMetadata(-1));
        [ValidationOptionAttribute(ValidationOption.Optional)]
        public Int32 __ItemId
        {
            get
            {
                return ((Int32)(base.GetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__ItemIdProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__ItemIdProperty, value);
            }
        }
		
		/// <summary>
		/// The context object is stored and returned as is. Like the other double-underscore
		/// properties, it may stay unset.
		/// </summary>
		public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase));
		[ValidationOptionAttribute(ValidationOption.Optional)]
		public Microsoft.SharePoint.WorkflowActions.WorkflowContext __Context
		{
			get
			{
				return ((Microsoft.SharePoint.WorkflowActions.WorkflowContext)(base.GetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__ContextProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__ContextProperty, value);
			}
		}
		
		public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase));
		[ValidationOptionAttribute(ValidationOption.Optional)]
		public Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties __InitParams
		{
			get
			{
				return ((Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties)(base.GetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__InitParamsProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__InitParamsProperty, value);
			}
		}

        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase));
        [ValidationOptionAttribute(ValidationOption.Optional)]
        public Guid __WorkflowId
        {
            get
            {
                return ((Guid)(base.GetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__WorkflowIdProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCallExternalMethodActivityBase.__WorkflowIdProperty, value);
            }
        }

        #region WBISnapshotable Members

            /// <summary>
            /// The list is created on the first read of Snapshots, and that same list is returned
            /// on every later read.
            /// </summary>
            private List<string> _Snapshots = null;
            public List<string> Snapshots
            {
                get
                {
                    if (_Snapshots == null) _Snapshots = new List<string>();
                    return _Snapshots;
                }
            }

            /// <summary>
            /// The value is recomputed by SnapshotHelper from this instance on every read and is
            /// not cached.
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

    #region Workflow services specifics

        /// <summary>
        /// Derived activities override this to do their work and return their own status.
        /// </summary>
        protected virtual ActivityExecutionStatus ExecuteBody(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }
		
		/// <summary>
		/// The snapshot is taken before base.OnMethodInvoking raises the MethodInvoking handlers.
		/// The string it returns is not used here.
		/// </summary>
		protected override void OnMethodInvoking(EventArgs e)
		{
            CreateSnapshot();
			base.OnMethodInvoking(e);
		}
		
		protected override void OnMethodInvoked(EventArgs e)
		{
            // The trace line goes through TryCatchMailException before base.OnMethodInvoked raises
            // the MethodInvoked handlers.
            WBLogger.TryCatchMailException(this, delegate()
            {
                WBLogger.TraceInfo(this, "Closing activity.");
            });

			base.OnMethodInvoked(e);
		}
        
    #endregion
	}
}
