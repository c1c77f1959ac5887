/*
 * Turns the ContextData string into a user id and exposes it as UserId. Execute HTML-decodes
 * ContextData with the static WorkBoxXMLParser.WBHtmlDecode, passes the decoded text to getUserId
 * on a new WorkBoxXMLParser instance, and stores the returned int. The double-underscore
 * properties carry the context, list, item id, activation properties and workflow id for binding.
 * The snapshot members delegate to SnapshotHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;



namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.WBActivityLogger, WBLogLevel.Verbose, "w3wp.exe")]
    [DisplayName("User Id From Modify Context")]
    [WBMailLogger("dev.one@company.example", WBLogSource.WBActivityLogger, WBLogLevel.Error)]

    public sealed class WBUserIdFromModifyContext : Activity, WBIInternalActivity, WBIActivity, WBISnapshotable
    {
        #region Properties
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(WBUserIdFromModifyContext));
        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), typeof(WBUserIdFromModifyContext));
        /// <summary>
        /// Unlike the other registrations here, __ItemId gets a default of -1 through
        /// PropertyMetadata, so reading it before any binding gives -1.
        /// </summary>
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), typeof(WBUserIdFromModifyContext), new PropertyMetadata((Object)(-1)));
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(SPWorkflowActivationProperties), typeof(WBUserIdFromModifyContext));
        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(WBUserIdFromModifyContext));

        /// <summary>
        /// Output, written by Execute with whatever getUserId returns.
        /// </summary>
        public static DependencyProperty UserIdProperty = DependencyProperty.Register("UserId", typeof(int), typeof(WBUserIdFromModifyContext));
        [ValidationOption(ValidationOption.Optional)]
        public int UserId
        {
            get
            {
                return ((int)(base.GetValue(WBUserIdFromModifyContext.UserIdProperty)));
            }
            set
            {
                base.SetValue(WBUserIdFromModifyContext.UserIdProperty, value);
            }
        }

        /// <summary>
        /// Input for Execute; it passes through WorkBoxXMLParser.WBHtmlDecode before it is parsed.
        /// </summary>
        public static DependencyProperty ContextDataProperty = DependencyProperty.Register("ContextData", typeof(string), typeof(WBUserIdFromModifyContext));
        [ValidationOption(ValidationOption.Optional)]
        public string ContextData
        {
            get
            {
                return ((string)(base.GetValue(WBUserIdFromModifyContext.ContextDataProperty)));
            }
            set
            {
                base.SetValue(WBUserIdFromModifyContext.ContextDataProperty, value);
            }
        }

        #region Snapshots

        /// <summary>
        /// Created on first read of Snapshots, so callers always get a list and never null.
        /// </summary>
        private List<string> _Snapshots;
        public List<string> Snapshots
        {
            get { if (_Snapshots == null) _Snapshots = new List<string>(); return _Snapshots; }
        }

        /// <summary>
        /// Delegates to SnapshotHelper, which decides what a snapshot contains.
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
        /// The only property in this class marked Required for validation, although Execute itself
        /// does not read it.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public WorkflowContext __Context
        {
            get
            {
                return ((WorkflowContext)(base.GetValue(WBUserIdFromModifyContext.__ContextProperty)));
            }
            set
            {
                base.SetValue(WBUserIdFromModifyContext.__ContextProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public string __List
        {
            get { return ((string)(base.GetValue(WBUserIdFromModifyContext.__ListProperty))); }
            set { base.SetValue(WBUserIdFromModifyContext.__ListProperty, value); }
        }

        [ValidationOption(ValidationOption.Optional)]
        public int __ItemId
        {
            get { return ((int)(base.GetValue(WBUserIdFromModifyContext.__ItemIdProperty))); }
            set { base.SetValue(WBUserIdFromModifyContext.__ItemIdProperty, value); }
        }

        [ValidationOption(ValidationOption.Optional)]
        public SPWorkflowActivationProperties __InitParams
        {
            get
            {
                return ((SPWorkflowActivationProperties)(base.GetValue(WBUserIdFromModifyContext.__InitParamsProperty)));
            }
            set
            {
                base.SetValue(WBUserIdFromModifyContext.__InitParamsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public Guid __WorkflowId
        {
            get { return ((System.Guid)(base.GetValue(WBUserIdFromModifyContext.__WorkflowIdProperty))); }
            set { base.SetValue(WBUserIdFromModifyContext.__WorkflowIdProperty, value); }
        }

        #endregion

        public WBUserIdFromModifyContext()
            : base()
        {
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
        {
            // A new parser is created on each run; decoding uses the static WBHtmlDecode, while
            // getUserId is called on this instance.
            WorkBoxXMLParser parser = new WorkBoxXMLParser();
                
            string contextData = this.ContextData;
            // Decoding must come first, because getUserId receives the decoded text rather than
            // the bound value.
            contextData = WorkBoxXMLParser.WBHtmlDecode(contextData);
            
            // The result goes straight into UserId. Nothing here catches an exception from
            // decoding or parsing, so such an exception ends Execute before it returns Closed.
            this.UserId = parser.getUserId(contextData);


            return ActivityExecutionStatus.Closed;
        }
    }
}
