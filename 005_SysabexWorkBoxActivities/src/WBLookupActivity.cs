/*
 * Reads one value through WBLookup.GetLookupValue, converts it to the type named by ReturnType,
 * and writes the result to the bindable Param property. Execute builds the lookup from Path, the
 * site and web IDs of Context, ListId parsed as a Guid, and ItemId. When WBEncode is set and the
 * converted value is a string, Execute then passes it through WBEncoding.EncodeHtmlAndWB. The
 * snapshot members hand the activity to SnapshotHelper, and a lazily created list holds snapshot
 * strings. Execute finishes in one call and returns Closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;
using System.IO;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.WBActivityLogger, WBLogLevel.Verbose, "w3wp.exe")]
    [WBMailLogger("dev.one@company.example", WBLogSource.WBActivityLogger, WBLogLevel.Error)]
    [DisplayName("Lookup")]
    public sealed class WBLookupActivity : Activity, WBIInternalActivity, WBIActivity, WBISnapshotable
    {
        #region Properties
        /// <summary>
        /// Kept separate from Context: Execute reads only Context, never this property.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Optional)]
        public WorkflowContext __Context
        {
            get { return ((WorkflowContext)(base.GetValue(__ContextProperty))); }
            set { base.SetValue(__ContextProperty, value); }
        }

        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(int), typeof(WBLookupActivity));
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(SPWorkflowActivationProperties), typeof(WBLookupActivity));
        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(System.Guid), typeof(WBLookupActivity));
        public static DependencyProperty __ListProperty = System.Workflow.ComponentModel.DependencyProperty.Register("__List", typeof(string), typeof(WBLookupActivity));

        /// <summary>
        /// Lookup path handed unchanged to WBLookup.GetLookupValue, which defines its format.
        /// </summary>
        public static DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(System.String), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Required)]
        public string Path
        {
            get
            {
                return ((string)(base.GetValue(WBLookupActivity.PathProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.PathProperty, value);
            }
        }

        /// <summary>
        /// Output, typed as object because ReturnType decides the runtime type; Execute sets it to
        /// the converted and possibly encoded value.
        /// </summary>
        public static DependencyProperty ParamProperty = DependencyProperty.Register("Param", typeof(System.Object), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Required)]
        public object Param
        {
            get
            {
                return base.GetValue(WBLookupActivity.ParamProperty);
            }
            set
            {
                base.SetValue(WBLookupActivity.ParamProperty, value);
            }
        }

        /// <summary>
        /// Parsed by WBVariableTypeHelper.ParseFromXaml in Execute. Although validation marks it
        /// optional, Execute passes it to the parser in every run, including when it is null.
        /// </summary>
        public static DependencyProperty ReturnTypeProperty = DependencyProperty.Register("ReturnType", typeof(System.String), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Optional)]
        public string ReturnType
        {
            get
            {
                return ((string)(base.GetValue(WBLookupActivity.ReturnTypeProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.ReturnTypeProperty, value);
            }
        }

        /// <summary>
        /// When true, string results go through WBEncoding.EncodeHtmlAndWB; values of other types
        /// are left as converted.
        /// </summary>
        public static DependencyProperty WBEncodeProperty = DependencyProperty.Register("WBEncode", typeof(bool), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Optional)]
        public bool WBEncode
        {
            get
            {
                return (bool)(base.GetValue(WBLookupActivity.WBEncodeProperty));
            }
            set
            {
                base.SetValue(WBLookupActivity.WBEncodeProperty, value);
            }
        }

        /// <summary>
        /// Marked optional for validation, yet Execute parses it with new Guid, which throws on
        /// null or on a string not in Guid format, so it must be set before the activity runs.
        /// </summary>
        public static DependencyProperty ListIdProperty = DependencyProperty.Register("ListId", typeof(System.String), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Optional)]
        public string ListId
        {
            get
            {
                return ((string)(base.GetValue(WBLookupActivity.ListIdProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.ListIdProperty, value);
            }
        }

        /// <summary>
        /// Source of the site and web IDs for the lookup. It must be set, because Execute reads
        /// Context.Site and Context.Web without a null check.
        /// </summary>
        public static DependencyProperty ContextProperty = DependencyProperty.Register("Context", typeof(WorkflowContext), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Optional)]
        public WorkflowContext Context
        {
            get
            {
                return ((WorkflowContext)(base.GetValue(WBLookupActivity.ContextProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.ContextProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public string __List
        {
            get
            {
                return ((string)(base.GetValue(WBLookupActivity.__ListProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.__ListProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public int __ItemId
        {
            get
            {
                return ((int)(base.GetValue(WBLookupActivity.__ItemIdProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.__ItemIdProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public SPWorkflowActivationProperties __InitParams
        {
            get
            {
                return ((SPWorkflowActivationProperties)(base.GetValue(WBLookupActivity.__InitParamsProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.__InitParamsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public System.Guid __WorkflowId
        {
            get
            {
                return ((System.Guid)(base.GetValue(WBLookupActivity.__WorkflowIdProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.__WorkflowIdProperty, value);
            }
        }

        /// <summary>
        /// Id of the list item, passed to the lookup together with ListId.
        /// </summary>
        public static DependencyProperty ItemIdProperty = DependencyProperty.Register("ItemId", typeof(int), typeof(WBLookupActivity));
        [ValidationOption(ValidationOption.Optional)]
        public int ItemId
        {
            get
            {
                return ((int)(base.GetValue(WBLookupActivity.ItemIdProperty)));
            }
            set
            {
                base.SetValue(WBLookupActivity.ItemIdProperty, value);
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
        #endregion

        protected override ActivityExecutionStatus Execute(
            ActivityExecutionContext context)
        {
            // Parsing comes first, so a bad ListId fails before any lookup is made.
            var listId = new Guid(this.ListId);
            var value = WBLookup.GetLookupValue(Path, Context.Site.ID, Context.Web.ID, listId, ItemId);
            // ReturnType becomes a type descriptor, and the raw lookup value is converted to it
            // before it reaches Param.
            var type = WBVariableTypeHelper.ParseFromXaml(ReturnType);
            Param = WBVariableTypeHelper.ConvertType(type, value);


            // Encoding is tried only after Param is set, and the empty catch keeps any failure
            // from stopping the activity. If Param is null, GetType throws, the exception is
            // swallowed, and Param stays null. If encoding throws, Param keeps the unencoded
            // string.
            try
            {
                // The type comparison is exact, so only a value whose runtime type is string is
                // encoded.
                if (WBEncode && Param.GetType() == typeof(string))
                {
                    Param = WBEncoding.EncodeHtmlAndWB(Param.ToString());
                }
            }
            catch
            {
            }


            return ActivityExecutionStatus.Closed;
        }
    }
}
