 /*
  * Workflow activity that copies the value bound to FieldFrom into FieldTo. When plain assignment
  * fails, it falls back to type conversion and then to the string form, and it can HTML-encode a
  * string result. Inputs are dependency properties so the workflow designer can bind them. Besides
  * the two fields, the activity carries host slots for list, item id, context, activation data and
  * workflow id. Snapshot support comes from SnapshotHelper, which is handed this activity, and a
  * snapshot list that is created on first use.
  */
 using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Microsoft.SharePoint.Workflow;

namespace Sysabex.WorkBox.Activities
{
    using Sysabex.WorkBox.Common;
    using Microsoft.SharePoint.WorkflowActions;
    
    /// <summary>
    /// These attributes set where this activity's log output goes. The SharePoint logger takes Info
    /// and Error combined as flags.
    /// </summary>
    [WBMailLoggerAttribute("workflow-errors@mail.example", WBLogSource.WorkFlow, WBLogLevel.Error)]
    [WBSharePointLoggerAttribute(WBLogSource.WorkFlow, (WBLogLevel.Info | WBLogLevel.Error), "w3wp.exe")]
    [System.ComponentModel.DisplayName("Lookup Copy Field")]
    public sealed class WBLookupCopyFieldActivity : Activity, WBIInternalActivity, WBIActivity, WBISnapshotable
    {

        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), typeof(WBLookupCopyFieldActivity));
        [ValidationOption(ValidationOption.Optional)]
        public System.String __List
        {
            get
            {
                return ((System.String)(base.GetValue(WBLookupCopyFieldActivity.__ListProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.__ListProperty, value);
            }
        }
        /// <summary>
        /// Through its metadata, __ItemId starts at -1 rather than 0.
        /// </summary>
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), typeof(WBLookupCopyFieldActivity), new PropertyMetadata(-1));
        [ValidationOption(ValidationOption.Optional)]
        public System.Int32 __ItemId
        {
            get
            {
                return ((int)(base.GetValue(WBLookupCopyFieldActivity.__ItemIdProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.__ItemIdProperty, value);
            }
        }
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(WBLookupCopyFieldActivity));
        [ValidationOption(ValidationOption.Optional)]
        public Microsoft.SharePoint.WorkflowActions.WorkflowContext __Context
        {
            get
            {
                return ((Microsoft.SharePoint.WorkflowActions.WorkflowContext)(base.GetValue(WBLookupCopyFieldActivity.__ContextProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.__ContextProperty, value);
            }
        }
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(WBLookupCopyFieldActivity));
        [ValidationOption(ValidationOption.Optional)]
        public Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties __InitParams
        {
            get
            {
                return ((Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties)(base.GetValue(WBLookupCopyFieldActivity.__InitParamsProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.__InitParamsProperty, value);
            }
        }
        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(System.Guid), typeof(WBLookupCopyFieldActivity));
        [ValidationOption(ValidationOption.Optional)]
        public System.Guid __WorkflowId
        {
            get
            {
                return ((Guid)(base.GetValue(WBLookupCopyFieldActivity.__WorkflowIdProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.__WorkflowIdProperty, value);
            }
        }
        private List<string> _Snapshots = null;

        /// <summary>
        /// The list is created on the first read, so this never returns null, and every later read
        /// returns the same instance.
        /// </summary>
        public List<string> Snapshots
        {

            get
            {
                if (this._Snapshots == null)
                {
                    this._Snapshots = new List<string>();
                }
                return this._Snapshots;
            }
        }

        /// <summary>
        /// Snapshot creation and the permanent-state text are both delegated to SnapshotHelper,
        /// which receives the whole activity.
        /// </summary>
        public string CreateSnapshot()
        {
            return SnapshotHelper.CreateSnapshot(this);
        }

        public string PermanentState
        {
            get { return SnapshotHelper.GetPermanentState(this); }
        }

        public WBLookupCopyFieldActivity()
        {

        }

        /// <summary>
        /// Source value, typed as object so a bound value of any type can be read; validation
        /// requires it to be set.
        /// </summary>
        public static DependencyProperty FieldFromProperty = DependencyProperty.Register("FieldFrom", typeof(System.Object), typeof(WBLookupCopyFieldActivity));

        [ValidationOption(ValidationOption.Required)]
        public System.Object FieldFrom
        {
            get
            {
                return ((Object)(base.GetValue(WBLookupCopyFieldActivity.FieldFromProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.FieldFromProperty, value);
            }
        }
        /// <summary>
        /// Copy target. Its runtime type at execution time drives the conversion fallback, so
        /// conversion only comes into play when FieldTo already holds a non-null value of the
        /// wanted type.
        /// </summary>
        public static DependencyProperty FieldToProperty = DependencyProperty.Register("FieldTo", typeof(System.Object), typeof(WBLookupCopyFieldActivity));

        [ValidationOption(ValidationOption.Required)]
        public System.Object FieldTo
        {
            get
            {
                return ((Object)(base.GetValue(WBLookupCopyFieldActivity.FieldToProperty)));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.FieldToProperty, value);
            }
        }
        /// <summary>
        /// When true and the copied result is a string, the result is passed through
        /// WBEncoding.EncodeHtmlAndWB.
        /// </summary>
        public static DependencyProperty WBEncodeProperty = DependencyProperty.Register("WBEncode", typeof(bool), typeof(WBLookupCopyFieldActivity));

        [ValidationOption(ValidationOption.Optional)]
        public bool WBEncode
        {
            get
            {
                return (bool)(base.GetValue(WBLookupCopyFieldActivity.WBEncodeProperty));
            }
            set
            {
                base.SetValue(WBLookupCopyFieldActivity.WBEncodeProperty, value);
            }
        }
        /// <summary>
        /// Tries, in order: direct assignment, conversion to the current type of FieldTo, then the
        /// string form of FieldFrom. Each step runs only if the previous one threw, and any failure
        /// is swallowed, so the activity always closes and FieldTo keeps its last value when every
        /// attempt fails. WBEncode then applies to whatever value FieldTo holds.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
        {
            try { FieldTo = FieldFrom; } catch
            {
                // FieldTo.GetType() throws when FieldTo is null, which sends control straight to
                // the ToString step. Example: if the direct set throws while FieldTo holds an
                // Int32, ConvertType is called with typeof(Int32) and FieldFrom.
                try { FieldTo = WBVariableTypeHelper.ConvertType(FieldTo.GetType(), FieldFrom); } catch
                {
                    // A null FieldFrom makes ToString throw, and that exception is swallowed.
                    try { FieldTo = FieldFrom.ToString(); } catch { }
                }
            }
            try
            {
                // The exact-type test limits encoding to strings. A null FieldTo throws on GetType
                // and is caught, so encoding is simply skipped.
                if (this.WBEncode && FieldTo.GetType() == typeof(String))
                {
                    FieldTo = WBEncoding.EncodeHtmlAndWB(FieldTo.ToString());
                }
            }
            catch { }
            // All work finishes within this single call, so nothing is scheduled to complete
            // later.
            return ActivityExecutionStatus.Closed;
        }
    }
}
