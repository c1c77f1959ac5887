/*
 * Holds the symbol strings that identify license parameters. A parameter is found by comparing one
 * of these strings with its Symbol, so changing a value here changes which stored parameter is
 * matched.
 */
namespace Sysabex.Utilities.Licensing.ObjectModel
{
    /// <summary>
    /// Defines constant values used.
    /// </summary>
    internal static class Const
    {
		internal const string TrialEndDateParameterName = "TrialEndDate";
		internal const string MaintenanceTypeParameterName = "MaintenanceType";
		internal const string MaintenanceEndDateParameterName = "MaintenanceEndDate";
		internal const string EndDateParameterName = "EndDate";
		internal const string IsTrialParameterName = "IsTrial";
		internal const string VersionNameParameterName = "VersionName";
		/// <summary>
		/// Stored in upper case; the License property lookups compare symbols with case ignored.
		/// </summary>
		internal const string CalParameterName = "CAL";
		internal const string ConcurrentUsersParameterName = "ConcurrentUsers";
        internal const string ConcurrentUsersHoursParameterName = "ConcurrentUsersHours";
		internal const string WfeParameterName = "WFE";
		internal const string AllowWorkflowEditionParameterName = "AllowWorkflowEdition";
		internal const string AllowWorkflowDeploymentParameterName = "AllowWorkflowDeployment";
		/// <summary>
		/// The stored symbol is FarmUserCountLimit rather than the constant's name, so license data
		/// must use that spelling.
		/// </summary>
		internal const string FarmUsersParameterName = "FarmUserCountLimit";
		internal const string DeploymentCountParameterName = "DeploymentCount";
		internal const string ActionsExecutionLimitParameterName = "ActionsExecutionLimit";
		internal const string ActionsExecutionTimespanParameterName = "ActionsExecutionTimespan";
	}
}
