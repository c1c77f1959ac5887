using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using SmartAssembly;

    /// <summary>
    /// Defines a license. This is the main interface to work with a license.
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    public interface ILicense
    {
        /// <summary>
        /// Gets the unique identifier of the license (identifying this license).
        /// </summary>
        [DataMember]
        string Id { get; }

        /// <summary>
        /// Gets or sets the name of the license (name only used for applications, not for programming).
        /// </summary>
        [DataMember]
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the internal.
        /// </summary>
        /// <value>The name of the internal.</value>
        [DataMember]
        string InternalName { get; set; }

        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        /// <value>The product identifier.</value>
        [DataMember]
        string ProductIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the solution template identifier.
        /// </summary>
        /// <value>The solution template identifier.</value>
        [DataMember]
        string SolutionTemplateIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the name of the solution template.
        /// </summary>
        /// <value>The name of the solution template.</value>
        [DataMember]
        string SolutionTemplateName { get; set; }

        /// <summary>
        /// Gets the licenses.
        /// </summary>
        [DataMember]
        Collection<ILicense> Licenses { get; }

        /// <summary>
        /// Provides the parameters of the license (do not mix up with the properties of this license object). As a license may have several licenses, the license's own parameters are always listed first, followed by the parameters of the cascaded licenses
        /// </summary>
        [DataMember]
        Collection<IParameter> Parameters { get; }

        /// <summary>
        /// Gets all parameters independent of who of the ILicense instances they are included (useful in shared-licenses-scenarios)
        /// </summary>
        Collection<IParameter> AllParameters { get; }

        /// <summary>
        /// Returns whether the license is valid or not
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Is this a trial license?
        /// </summary>
        /// <value>true if this license instance represents a trial; otherwise false.</value>
        bool Trial { get; }

        /// <summary>
        /// Gets a value indicating whether this license instance represents a time limited product.
        /// </summary>
        /// <value><c>true</c> if the license is limited by time span; otherwise, <c>false</c>.</value>
        bool TimeLimited { get; }

        /// <summary>
        /// Gets the days to expire.
        /// </summary>
        /// <value>-1 means unlimited.</value>
        int DaysToExpire { get; }

        /// <summary>
        /// Does this license have maintenance?
        /// </summary>
        /// <value>true if this license instance has a maintenance; otherwise false.</value>
        bool HasMaintenance { get; }

        /// <summary>
        /// Is the maintenance of the license valid?
        /// </summary>
        /// <value><c>true</c> if this license maintenance is valid; otherwise, <c>false</c>.</value>
        bool ValidMaintenance { get; }

        /// <summary>
        /// Whether this instance has cal counting enabled.
        /// </summary>
        /// <value><c>true</c> if this license instance has 'CAL parameter' specified and is >=0; otherwise, <c>false</c>.</value>
        bool CalEnabled { get; }

        /// <summary>
        /// Gets the CAL defined by the license.
        /// </summary>
        /// <value>The CAL's limit. Will return -1 if this license instance does not make use of CALs.</value>
        int Cals { get; }

        /// <summary>
        /// Gets the number of CALs granted by the license.
        /// </summary>
        /// <value>The cals limit.</value>
        int CalsLimit { get; }

        /// <summary>
        /// Gets the used CALs.
        /// </summary>
        /// <value>The number of CALs used.</value>
        int CalsUsed { get; }

        /// <summary>
        /// Gets a value indicating whether the CAL limit has been exceeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the CAL limit has been exceeded; otherwise, <c>false</c>.
        /// </value>
        bool CalsExceeded { get; }

        /// <summary>
        /// Gets a value indicating whether the Concurrent user limit has been counted.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Concurrent User  limit has been counted; otherwise, <c>false</c>.
        /// </value>
        bool ConcurrentUsersEnabled { get; }

        /// <summary>
        /// Gets the Concurrent User Count defined by the license.
        /// </summary>
        /// <value>The Concurrent User Count. </value>
        int ConcurrentUsers { get; }

        /// <summary>
        /// Gets the concurrent users limit.
        /// </summary>
        /// <value>The 'number of concurrent user' limit.</value>
        int ConcurrentUsersLimit { get; }

        /// <summary>
        /// Gets the used Concurrent user.
        /// </summary>
        /// <value>The Concurrent user used.</value>
        int ConcurrentUsersUsed { get; }

        /// <summary>
        /// Gets a value indicating whether the Concurrent users limit has been exceeded.
        /// </summary>
        /// <value><c>true</c> if the Concurrent users limit has been exceeded; otherwise, <c>false</c>.</value>
        bool ConcurrentUsersExceeded { get; }

        /// <summary>
        /// Gets the count of hours from now when a concurrent users value is valid.
        /// </summary>
        /// <value>Defined concurrent user hours. </value>
        int ConcurrentUsersHours { get; }

        /// <summary>
		/// Gets the allowed amount of CALs that can be redeem in a day
		/// </summary>
		/// <value>The allowed changes times for cal.</value>
		int AllowedDailyCalChange { get; }

        /// <summary>
        /// Gets the number Workflow Editors (WFE).
        /// </summary>
        /// <value>The number of WFEs. Will return -1 if this license instance does not make use of WFEs.</value>
        int Wfes { get; }

        /// <summary>
        /// Gets the used WFEs (workflow editors).
        /// </summary>
        /// <value>The number of WFEs used.</value>
        int WfesUsed { get; }

        /// <summary>
        /// Gets a value indicating whether the WFE limit has been exceeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the WFE limit has been exceeded; otherwise, <c>false</c>.
        /// </value>
        bool WfesExceeded { get; }

        /// <summary>
        /// Gets a value indicating whether this license instance is a wfe license with an upper limit of concurrent apps in editing mode
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is wfe]; otherwise, <c>false</c>.
        /// </value>
        bool WfeEnabled { get; }

        /// <summary>
        /// Gets the number of farm users defined in the license.
        /// </summary>
        /// <value>The farm users.</value>
        int FarmUsers { get; }

        /// <summary>
        /// Gets the number of farm users that are used.
        /// </summary>
        /// <value>The farm users used.</value>
        int FarmUsersUsed { get; }

        /// <summary>
        /// Gets a value indicating whether the farm user limit has been exceeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the farm user limit has been exceeded; otherwise, <c>false</c>.
        /// </value>
        bool FarmUserEnabled { get; }

        /// <summary>
        /// Gets the deployment count.
        /// </summary>
        /// <value>The deployment count defined in the license.</value>
        int DeploymentCount { get; }

        /// <summary>
        /// Gets a value indicating whether [actions execution limit enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [actions execution limit enabled]; otherwise, <c>false</c>.
        /// </value>
        bool ActionsExecutionLimitEnabled { get; }

        /// <summary>
        /// Gets the actions execution limit.
        /// </summary>
        /// <value>The actions execution limit.</value>
        int ActionsExecutionLimit { get; }

        /// <summary>
        /// Gets the actions execution timespan.
        /// </summary>
        /// <value>The actions execution timespan.</value>
        int ActionsExecutionTimespan { get; }

        /// <summary>
        /// Gets the actions executed.
        /// </summary>
        /// <value>The actions executed.</value>
        int ActionsExecuted { get; }

        /// <summary>
        /// Gets a value indicating whether [actions execution limit exceeded].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [actions execution limit exceeded]; otherwise, <c>false</c>.
        /// </value>
        bool ActionsExecutionLimitExceeded { get; }

        /// <summary>
        /// Notices the actions excution.
        /// </summary>
        /// <param name="actionsCount">The actions count.</param>
        /// <param name="username">The username.</param>
        void NoticeActionsExcution(uint actionsCount = 1, string username = null);

        /// <summary>
        /// Determines whether [is license valid for the [currentUser] specified.
        /// </summary>
        /// <param name="userName">The current user (using impersonation).</param>
        /// <returns><c>true</c> if [is license valid for the [currentUser] specified; otherwise, <c>false</c>.</returns>
        bool IsValid(string userName);

        /// <summary>
        /// Gets the specified parameter's value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>The parameter value to be converted or null if parameter not found.</returns>
        object GetParameterValue(string parameterName);
    }
}
