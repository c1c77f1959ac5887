/*
 * A rule condition for If/Else branches that evaluates the ConditionValue text through
 * WBXPathParser.DecodingFunction and can invert the result. Evaluate may first trim a two-part
 * internal logical pattern. It then parses the text to a boolean while counting errors. On errors
 * it raises an exception through WBLogger.TryCatchMailException and returns the result without
 * inverting it; otherwise a ConditionBehaviour of false flips the result. The same
 * double-underscore properties as the activities are registered here, and the snapshot members
 * forward to SnapshotHelper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.ComponentModel;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;
using WBXPathParser = Sysabex.WorkBox.Common.WBXPathParser;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.Condition, WBLogLevel.Exception, "w3wp.exe" )]
    [WBMailLogger("condition.log@mail.example", WBLogSource.Condition, WBLogLevel.Debug)]
    [DisplayName("If Else Condition")]
    public sealed class WBIfElseCondition : ActivityCondition, WBIInternalActivity
    {
        public static DependencyProperty __InitParamsProperty =
           DependencyProperty.Register("__InitParams", typeof(SPWorkflowActivationProperties),
           typeof(WBIfElseCondition));

        public static DependencyProperty __WorkflowIdProperty =
            DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(WBIfElseCondition));
        public static DependencyProperty __ContextProperty =
            DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(WBIfElseCondition));
        public static DependencyProperty __ListProperty =
            DependencyProperty.Register("__List", typeof(string), typeof(WBIfElseCondition));
        public static DependencyProperty __ItemIdProperty =
            DependencyProperty.Register("__ItemId", typeof(int), typeof(WBIfElseCondition),
            new PropertyMetadata(-1));

        public static DependencyProperty ConditionValueProperty =
            DependencyProperty.Register("ConditionValue", typeof(string), typeof(WBIfElseCondition));

        /// <summary>
        /// Marked Required for validation, yet Evaluate still handles null or empty text by
        /// returning false.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public string ConditionValue
        {
            get { return (string)GetValue(ConditionValueProperty); }
            set { SetValue(ConditionValueProperty, value); }
        }

        public static DependencyProperty ConditionBehaviourProperty =
            DependencyProperty.Register("ConditionBehaviour", typeof(bool), typeof(WBIfElseCondition));

        /// <summary>
        /// True keeps the parsed result and false inverts it, but the inversion happens only when
        /// parsing reports no errors.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public bool ConditionBehaviour
        {
            get { return (bool)GetValue(ConditionBehaviourProperty); }
            set { SetValue(ConditionBehaviourProperty, value); }
        }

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



        /// <summary>
        /// A null or empty ConditionValue yields false whatever ConditionBehaviour says. Example:
        /// text that parses to true with no errors returns true when ConditionBehaviour is true and
        /// false when it is false.
        /// </summary>
        public override bool Evaluate(
            System.Workflow.ComponentModel.Activity activity,
            IServiceProvider provider)
        {
            bool value = false;
            if (ConditionValue != null && ConditionValue.Length > 0)
            {
                string wCondition = ConditionValue;
                int errors = 0;
                // The text goes through RemoveStatementEnds with 1 only when it matches the
                // internal logical pattern and splits on booleanSplitters into exactly two parts.
                // One part, or three or more, leaves it unchanged. The split is used only for this
                // count.
                if (WBXPathParser.DecodingFunction.IsInternalLogicalPattern(wCondition))
                {
                    string[] parts = wCondition.Split(WBXPathParser.DecodingFunction.booleanSplitters, StringSplitOptions.None);
                    if (parts.Length == 2)
                        wCondition = WBXPathParser.DecodingFunction.RemoveStatementEnds(wCondition, 1);
                }
                // errors receives the number of problems found, and the returned boolean is kept
                // even when errors is nonzero.
                value = WBXPathParser.DecodingFunction.ParseXPathExpressionToLogicValue(wCondition, out errors, false);
                if (errors > 0)
                {
                    StringBuilder message = new StringBuilder();
                    message.AppendLine("If/Else Activity: Number of errors: " + errors.ToString() + ".More information you can find in Share Point logs");

                    // The exception is thrown inside the delegate given to
                    // WBLogger.TryCatchMailException. If that call returns, Evaluate returns the
                    // parsed value without applying ConditionBehaviour.
                    WBLogger.TryCatchMailException(this, () =>
                    {
                        throw new Exception(message.ToString());
                    });
                    return value;
                }

                if (ConditionValue != null && !ConditionBehaviour)
                {
                    value = !value;
                }
            }

            return value;
        }




        /// <summary>
        /// Snapshot support
        /// </summary>
        private List<string> _Snapshots;
        /// <summary>
        /// Created on first access. The sender passed to SnapshotHelper is this condition object
        /// itself, so each snapshot is the condition's own markup.
        /// </summary>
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

        /// <summary>
        /// Null while __InitParams is unset. GetPermanentState lists only properties whose owner
        /// type derives from Activity; this class is an ActivityCondition, so the properties
        /// registered on it do not appear in that list.
        /// </summary>
        public string PermanentState
        {
            get
            {
                return SnapshotHelper.GetPermanentState(this);
            }
        }
    }
}
