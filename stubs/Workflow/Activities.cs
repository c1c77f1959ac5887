// Stand-in for Windows Workflow Foundation 3's System.Workflow.Activities: sequences, if-else
// branches, and the state machine in its plainest working form (each state runs its initialization
// activities; a SetState names the next state; the workflow ends in its completed state or when no
// next state is set).
using System;
using System.Linq;
using System.Workflow.ComponentModel;

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity
    {
    }

    public class SequentialWorkflowActivity : SequenceActivity
    {
    }

    public class StateInitializationActivity : SequenceActivity
    {
    }

    public class StateActivity : CompositeActivity
    {
    }

    public class SetStateActivity : Activity
    {
        public string TargetStateName { get; set; }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Activity root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            var machine = root as StateMachineWorkflowActivity;
            if (machine != null)
            {
                machine.NextStateName = TargetStateName;
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public class IfElseBranchActivity : SequenceActivity
    {
        public ActivityCondition Condition { get; set; }
    }

    /// <summary>Runs the first branch whose condition holds; a branch without a condition always does.</summary>
    public class IfElseActivity : CompositeActivity
    {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            foreach (IfElseBranchActivity branch in Activities.OfType<IfElseBranchActivity>())
            {
                if (branch.Condition == null)
                {
                    branch.Run();
                    break;
                }
                branch.Condition.BindScope = branch;
                if (branch.Condition.Evaluate(branch, null))
                {
                    branch.Run();
                    break;
                }
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public class StateMachineWorkflowActivity : CompositeActivity
    {
        public string InitialStateName { get; set; }

        public string CompletedStateName { get; set; }

        /// <summary>The state the workflow is in, once it runs.</summary>
        public string CurrentStateName { get; private set; }

        internal string NextStateName;

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            string state = InitialStateName ?? Activities.OfType<StateActivity>().Select(s => s.Name).FirstOrDefault();
            for (int step = 0; state != null; step++)
            {
                if (step > 1000)
                {
                    throw new InvalidOperationException("The state machine did not come to an end.");
                }
                StateActivity current = Activities.OfType<StateActivity>().FirstOrDefault(s => s.Name == state);
                if (current == null)
                {
                    throw new InvalidOperationException("No state " + state);
                }
                CurrentStateName = state;
                NextStateName = null;
                current.Run();
                state = state == CompletedStateName ? null : NextStateName;
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Calls a method of a host service; the host here offers none, so only the hooks run.</summary>
    public class CallExternalMethodActivity : Activity
    {
        public Type InterfaceType { get; set; }

        public string MethodName { get; set; }

        protected virtual void OnMethodInvoking(EventArgs e)
        {
        }

        protected virtual void OnMethodInvoked(EventArgs e)
        {
        }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            OnMethodInvoking(EventArgs.Empty);
            OnMethodInvoked(EventArgs.Empty);
            return ActivityExecutionStatus.Closed;
        }
    }
}

namespace System.Workflow.Activities.Rules
{
    /// <summary>A set of rules; no rule engine runs here.</summary>
    public class RuleSet
    {
    }
}
