/*
 * Workflow activity that reads one value out of an HTML-encoded XML context string and publishes
 * it through the bindable Param property. Execute decodes ContextData, then uses ParamName to
 * choose what to extract: the state name, the chosen action name, or a named parameter of the
 * chosen action. A named parameter is converted to the type described by ParamType. Inputs and
 * output are workflow dependency properties, so the workflow binds values into and out of them,
 * and later activities can read Param once this one has closed.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Compiler;

using Microsoft.SharePoint;

using Sysabex.WorkBox.Common;
using Microsoft.SharePoint.WorkflowActions;
using System.ComponentModel;
using Microsoft.SharePoint.Workflow;

namespace Sysabex.WorkBox.Activities
{
    [DisplayName("Bind Params")]
    [WBMailLogger(
    "developer.two@vendor.example",
    WBLogSource.Desktop,
    WBLogLevel.Error)]
    [WBSharePointLogger(
        WBLogSource.Desktop,
        WBLogLevel.Debug,
        "w3wp.exe")]
    public sealed class WBBindParams : Activity, WBIInternalActivity
    {
        private static Type t = typeof(WBBindParams);

        public WBBindParams()
        {
        }

        /// <summary>
        /// Created lazily on first read so callers never receive null; later reads return the same
        /// list instance.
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
        /// The snapshot text and PermanentState are both produced by SnapshotHelper from this
        /// instance; nothing is cached in this class.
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

        /// <summary>
        /// Completes synchronously: every path that returns sets Param first and returns Closed in
        /// the same call, so the activity never waits on an event.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
        {
            WorkBoxXMLParser parser = new WorkBoxXMLParser();

            string _contextData = ContextData;

            // The context arrives HTML-encoded, so it is decoded once before any parsing; the two
            // reserved lookups and the parameter lookup below all work on the decoded text.
            _contextData = WorkBoxXMLParser.WBHtmlDecode(_contextData);

            // ParamName is compared case-sensitively against two reserved names. "StateName"
            // stores the parser's state result directly, with no type conversion, whatever
            // ParamType says.
            if (ParamName.ToString().Equals("StateName"))
            {
                Param = parser.GetState(_contextData);
                return ActivityExecutionStatus.Closed;

            }
            // "ChoosenAction" likewise stores the action name unconverted; any other ParamName is
            // looked up as a parameter of the chosen action.
            if (ParamName.ToString().Equals("ChoosenAction"))
            {
                Param = parser.GetChoosenActionName(_contextData);
                return ActivityExecutionStatus.Closed;
            }

            string variableValue = string.Empty;
            // The parameter value comes back as text and is given a type only afterwards, from
            // ParamType as parsed from its XAML form.
            variableValue = parser.GetChoosenActionParamValue(_contextData, ParamName);

            WBVariableType variable = WBVariableTypeHelper.ParseFromXaml(ParamType);

            try
            {
                // The first attempt passes the current web's locale, so culture-dependent parsing
                // follows that web's settings.
                Param = WBVariableTypeHelper.ConvertType(variable, variableValue, __Context.Web.Locale);
            }
            catch
            {
                // Any exception in the first attempt falls back to the overload without a locale,
                // including a null __Context or Web, which throws on the dereference above. If
                // this call also throws, the exception leaves Execute.
                Param = WBVariableTypeHelper.ConvertType(variable, variableValue);
            }

            return ActivityExecutionStatus.Closed;

        }


        #region GUI

        #region dependencyProperties
        /// <summary>
        /// Holds the encoded XML that Execute parses. Optional means workflow validation does not
        /// insist on a binding.
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public string ContextData
        {
            get
            {
                return (string)(this.GetValue(ContextDataProperty));
            }
            set
            {
                this.SetValue(ContextDataProperty, value);
            }
        }

        /// <summary>
        /// Output of the activity. Its runtime type depends on the branch taken: the parser's
        /// result for the two reserved names, or the converted variable value otherwise.
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public object Param
        {
            get
            {
                return ((object)(base.GetValue(ParamProperty)));
            }
            set
            {
                base.SetValue(ParamProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public string ParamName
        {
            get
            {
                return ((string)(base.GetValue(ParamNameProperty)));
            }
            set
            {
                base.SetValue(ParamNameProperty, value);
            }
        }

        /// <summary>
        /// Text that WBVariableTypeHelper.ParseFromXaml turns into the target type; it is ignored
        /// when ParamName is one of the two reserved names.
        /// </summary>
        [ValidationOption(ValidationOption.Optional)]
        public string ParamType
        {
            get
            {
                return ((string)(this.GetValue(ParamTypeProperty)));
            }
            set
            {
                this.SetValue(ParamTypeProperty, value);
            }
        }

        #endregion

        #region __ dependency properties

        /// <summary>
        /// Bindable context properties. Execute reads only __Context, and only to get its Web's
        /// locale.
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

        #endregion

        #region dependencyProperties
        /// <summary>
        /// Registered names match the wrapper properties above, which read and write their values
        /// through these keys.
        /// </summary>
        public static DependencyProperty ContextDataProperty = DependencyProperty.Register("ContextData", typeof(string), typeof(WBBindParams));
        public static DependencyProperty ParamProperty = DependencyProperty.Register("Param", typeof(System.Object), typeof(WBBindParams));
        public static DependencyProperty ParamNameProperty = DependencyProperty.Register("ParamName", typeof(string), typeof(WBBindParams));
        public static DependencyProperty ParamTypeProperty = DependencyProperty.Register("ParamType", typeof(string), typeof(WBBindParams));
        #endregion

        #region __ dependencyProperties
        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), typeof(WBBindParams));
        /// <summary>
        /// __ItemId reads as -1 rather than 0 when nothing is bound.
        /// </summary>
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), typeof(WBBindParams), new PropertyMetadata(-1));
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(WBBindParams));
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(WBBindParams));
        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(Guid), typeof(WBBindParams));

        #endregion

        #endregion
    }
}
