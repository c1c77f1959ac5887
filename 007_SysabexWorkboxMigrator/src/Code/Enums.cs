namespace Sysabex.Workbox.Migrator.Code
{
    /// <summary>
    /// The wizard's steps in the order it shows them; each name is its label's name without "Label".
    /// </summary>
    public enum StepType
    {
        StartInformation,
        CountElements,
        Migration,
        Summary,
        TimerJob
    }

    public enum LogType
    {
        Information,
        Error,
        Exception
    }

    /// <summary>The kinds of history event stored in the EventType column.</summary>
    public enum WBHistoryItemType
    {
        WorkflowCancelled,
        ActionResultError,
        InitParams,
        State,
        Decision,
        Action,
        Activity,
        ActionParameter,
        AppParameter
    }
}
