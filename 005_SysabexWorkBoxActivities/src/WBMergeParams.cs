/*
 * Workflow activity that turns the Params text into a value for ReturnParam. Execute climbs from
 * its own activity to the root of the workflow tree and passes Params, that root and __Context to
 * the SharePoint ProcessStringField helper. It then tries to convert the resulting string to the
 * runtime type of the value ReturnParam currently holds, and falls back to storing the string
 * itself. All failures are swallowed and the activity always reports Closed. It carries the same
 * double-underscore properties and snapshot forwarding as the other WorkBox activities, but takes
 * no snapshot during Execute.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;
using System.ComponentModel;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.Condition, WBLogLevel.Exception, "w3wp.exe")]
    [WBMailLogger("mergeparams.log@mail.example", WBLogSource.Condition, WBLogLevel.Debug)]
    [DisplayName("Merge Params")]
    public sealed class WBMergeParams : Activity, WBIInternalActivity
    {
        #region Dependency properties
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(SPWorkflowActivationProperties), typeof(WBMergeParams));

        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(WBMergeParams));
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(WBMergeParams));
        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(string), typeof(WBMergeParams));
        /// <summary>
        /// PropertyMetadata makes -1 the default, so __ItemId reads -1 until a value is bound or
        /// assigned.
        /// </summary>
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(int), typeof(WBMergeParams), new PropertyMetadata(-1));
        #endregion Dependency properties
        #region Dependency properties (lite)
        public static DependencyProperty ParamsProperty = DependencyProperty.Register("Params", typeof(string), typeof(WBMergeParams));
       
        /// <summary>
        /// Typed as object. Execute uses the type of the value already held here as the conversion
        /// target, so what is bound in beforehand decides the output type.
        /// </summary>
        public static DependencyProperty ReturnParamProperty = DependencyProperty.Register("ReturnParam", typeof(object), typeof(WBMergeParams));
        #endregion Dependency properties (lite)




        #region IWBActivity members

        /// <summary>
        /// __List
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public string __List
        {
            get { return (string)GetValue(__ListProperty); }
            set { this.SetValue(__ListProperty, value); }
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
                this.SetValue(__ItemIdProperty, value);
            }
        }


        /// <summary>
        /// __Context
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public WorkflowContext __Context
        {
            // Unlike the other double-underscore properties, __Context is marked Required for
            // validation. Execute passes it straight to ProcessStringField.
            get { return ((WorkflowContext)(this.GetValue(__ContextProperty))); }
            set { this.SetValue(__ContextProperty, value); }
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





        /// <summary>
        /// Params are set to dependency properties
        /// </summary>

        [ValidationOption(ValidationOption.Optional)]
        public string Params
        {
            get
            {
                // The as cast gives null for an unset or non-string value instead of throwing.
                return this.GetValue(ParamsProperty) as string;
            }
            set
            {
                this.SetValue(ParamsProperty, value);
            }
        }
        /// <summary>
        /// Return values is of this
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public object ReturnParam
        {
            get
            {
                return (object)this.GetValue(ReturnParamProperty);
            }
            set
            {
                this.SetValue(ReturnParamProperty, value);
            }
        }

        /// <summary>
        /// Snapshot support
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

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
        {
            try
            {
                //Get the container project of this activity
                System.Workflow.ComponentModel.Activity curActivity = context.Activity;
                // The loop stops at the activity that has no parent, the root of the workflow, and
                // that root is what ProcessStringField receives.
                while (curActivity.Parent != null)
                    curActivity = curActivity.Parent;

                string processed = Microsoft.SharePoint.WorkflowActions.Helper.ProcessStringField(Params, curActivity, __Context);
                try
                {
                    // The target type comes from ReturnParam's current value: if it holds an int,
                    // the string is converted to int. If ReturnParam is null, GetType throws and
                    // the catch assigns the raw string instead. The same happens when ConvertType
                    // fails.
                    this.ReturnParam = WBVariableTypeHelper.ConvertType(ReturnParam.GetType(), processed);
                }
                catch
                {
                    try
                    {
                        // After this fallback, ReturnParam holds a string whatever type it held
                        // before.
                        this.ReturnParam = processed;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            // Returned on every path, including when processing threw. A failure shows only as
            // ReturnParam left unchanged or set to the processed string.
            return ActivityExecutionStatus.Closed;
        }



    }
}
