/*
 * Copies the bound Value into the bound Variable as one workflow step. ExecuteBody does the
 * assignment under elevated privileges inside a TryCatchMailException guard. It writes a trace
 * line when the guard reports failure and returns Closed in every case.
 */
using System;
using Sysabex.WorkBox.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.ComponentModel;

namespace Sysabex.WorkBox.Activities
{
  /// <summary>
  /// Activity used to set value to workflow variable.
  /// </summary>
  [DisplayName("Set Workflow Variable's Value")]
  [WBSharePointLogger(WBLogSource.WorkflowEngine, WBLogLevel.Debug, "w3wp.exe"), WBMailLogger("workflow.dev@mail.example", WBLogSource.WorkflowEngine, WBLogLevel.Fatal)]
  public sealed class WBSetWorkflowVariableValueActivity : WBActivityBase
  {
    private static Type t = typeof(WBSetWorkflowVariableValueActivity);
    /// <summary>
    /// Typed as object so the property can be bound to a workflow variable of any type.
    /// </summary>
    public static DependencyProperty VariableProperty = DependencyProperty.Register("Variable", typeof(object), t);
    public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), t);

    /// <summary>
    /// Default constructor.
    /// </summary>
    public WBSetWorkflowVariableValueActivity()
      : base()
    {
    }

    #region Public Properties

    /// <summary>
    /// Variable with value to fix.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public object Variable
    {
      get
      {
        return (object)GetValue(VariableProperty);
      }
      set
      {
        SetValue(VariableProperty, value);
      }
    }

    /// <summary>
    /// Fixed value to store in variable.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public object Value
    {
      get
      {
        return (object)GetValue(ValueProperty);
      }
      set
      {
        SetValue(ValueProperty, value);
      }
    }

    #endregion Public Properties

    #region Protected Methods

    /// <summary>
    /// Etecutes activity - fixes variable's value.
    /// </summary>
    /// <param name="context">Current activity execution context.</param>
    /// <returns>Result of activity execution.</returns>
    protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
    {
      // The elevation covers the whole step, but the step only assigns between two dependency
      // properties.
      SPSecurity.RunWithElevatedPrivileges(delegate()
      {
        bool success = WBLogger.TryCatchMailException(
          this,
          delegate()
          {
            WBLogger.TraceInfo(this, "Setting workflow variable.");
            WBLogger.TraceInfo(this, "Variable old value: ", Variable);

            // When Variable is bound through an ActivityBind, SetValue writes through to the bound
            // target, which is how the workflow variable itself gets the new value.
            Variable = Value;

            WBLogger.TraceInfo(this, "Variable new value: ", Value);
            WBLogger.TraceInfo(this, "Workflow variable has been set.");
          }
        );

        // A failure is only traced. The activity still closes normally, so the workflow goes on
        // with the variable unchanged.
        if (!success)
        {
          WBLogger.TraceInfo(this, "Failed setting workflow variable.");
        }
      }
      );

      return ActivityExecutionStatus.Closed;
    }

    #endregion Protected Methods
  }
}
