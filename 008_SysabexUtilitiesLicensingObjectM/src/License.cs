using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using System.Collections.ObjectModel;
    using SmartAssembly;
    using Sysabex.Utilities.Licensing.ObjectModel.Extensions;


    /// <summary>
    /// This class defines a license.
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    [DataContract(Namespace = "http://www.sysabex.com/objectmodel")]
    [KnownType("GetTypes")]
    internal class License : ILicense
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        [DefaultValue("")]
        public string Id { get; private set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        [DefaultValue("")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the name of the internal.
        /// </summary>
        /// <value>The name of the internal.</value>
        [DataMember]
        [DefaultValue("")]
        public string InternalName { get; set; }
        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        /// <value>The product identifier.</value>
        [DataMember]
        [DefaultValue("")]
        public string ProductIdentifier { get; set; }
        /// <summary>
        /// Gets or sets the solution template identifier.
        /// </summary>
        /// <value>The solution template identifier.</value>
        [DataMember]
        [DefaultValue("")]
        public string SolutionTemplateIdentifier { get; set; }
        /// <summary>
        /// Gets or sets the name of the solution template.
        /// </summary>
        /// <value>The name of the solution template.</value>
        [DataMember]
        [DefaultValue("")]
        public string SolutionTemplateName { get; set; }
        /// <summary>
        /// Gets the license's parameters.
        /// </summary>
        /// <value>The parameters.</value>
        [DataMember]
        public Collection<IParameter> Parameters
        {
            // Created on demand because DataContractSerializer skips constructors on
            // deserialization, so the field can be null after reading XML.
            get
            {
                if (_parameters == null)
                {
                    _parameters = new Collection<IParameter>();
                }

                return _parameters;
            }
        }

        private Collection<IParameter> _parameters;

        /// <summary>
        /// Gets all parameters (own parameters plus da cascade licenses parameters).
        /// </summary>
        /// <value>All parameters.</value>
        public Collection<IParameter> AllParameters
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the licenses.
        /// </summary>
        [DataMember]
        public Collection<ILicense> Licenses
        {
            // Same lazy creation as Parameters, since the backing field is not set when
            // deserialized.
            get
            {
                if (_licenses == null)
                {
                    _licenses = new Collection<ILicense>();
                }

                return _licenses;
            }
        }

        private Collection<ILicense> _licenses;

        /// <summary>
        /// Returns whether the license is valid or not
        /// </summary>
        public bool Valid { get { return true; } }

        /// <summary>
        /// Is this a trial license?
        /// </summary>
        /// <value>true if this license instance represents a trial; otherwise false.</value>
        public bool Trial
        {
            get
            {
                var value = false;
                // Reads the field, not the Parameters property, so this throws if the field is
                // still null after deserialization; the cast throws if an IsTrial parameter is not
                // a single bool parameter.
                var param = _parameters.FirstOrDefault(p => p.Symbol.Equals("IsTrial", StringComparison.InvariantCultureIgnoreCase));
                if ((param != null) && param.HasValue)
                {
                    value = ((ISingleParameter<bool>)param).Value;
                }
                return value;
            }
        }

        /// <summary>
        /// Does this license have maintenance?
        /// </summary>
        /// <value>true if this license instance has a maintenance; otherwise false.</value>
        public bool HasMaintenance
        {
            get
            {
                var value = false;
                // The "as" cast gives null for a ranged or differently typed parameter, which
                // reads as no maintenance instead of throwing.
                var param = _parameters.FirstOrDefault(p => p.Symbol.Equals("MaintenanceEndDate", StringComparison.InvariantCultureIgnoreCase)) as ISingleParameter<DateTime>;
                if ((param != null) && param.HasValue)
                {
                    // Compared against UtcNow, so the stored end date is treated as UTC; a date
                    // equal to now counts as expired.
                    value = param.Value > DateTime.UtcNow;
                }
                return value;
            }
        }

        /// <summary>
        /// Is the maintenance of the license valid?
        /// </summary>
        /// <value><c>true</c> if this license maintenance is valid; otherwise, <c>false</c>.</value>
        public bool ValidMaintenance
        {
            get
            {
                var value = false;
                // Same rule as HasMaintenance, so both properties always return the same value.
                var param = _parameters.FirstOrDefault(p => p.Symbol.Equals("MaintenanceEndDate", StringComparison.InvariantCultureIgnoreCase)) as ISingleParameter<DateTime>;
                if ((param != null) && param.HasValue)
                {
                    value = param.Value > DateTime.UtcNow;
                }
                return value;
            }
        }

        /// <summary>
        /// Whether this instance has cal counting enabled.
        /// </summary>
        /// <value><c>true</c> if this license instance has 'CAL parameter' specified and is >=0; otherwise, <c>false</c>.</value>
        public bool CalEnabled
        {
            get
            {
                var value = false;
                // HasValue is false when the value equals default(int), so CAL = 0 reads as
                // disabled, not as a zero limit.
                var param = _parameters.FirstOrDefault(p => p.Symbol.Equals("CAL", StringComparison.InvariantCultureIgnoreCase)) as ISingleParameter<int>;
                if ((param != null) && param.HasValue)
                {
                    value = true;
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the CAL defined by the license.
        /// </summary>
        /// <value>The CAL's limit. Will return -1 if this license instance does not make use of CALs.</value>
        public int Cals
        {
            get
            {
                // -1 is returned both when CAL is absent and when it is 0, because 0 fails
                // HasValue.
                var value = -1; // default value
                var param = _parameters.FirstOrDefault(p => p.Symbol.Equals("CAL", StringComparison.InvariantCultureIgnoreCase)) as ISingleParameter<int>;
                if ((param != null) && param.HasValue)
                {
                    value = param.Value;
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the number of CALs granted by the license.
        /// </summary>
        /// <value>The cals limit.</value>
        public int CalsLimit
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the used CALs.
        /// </summary>
        /// <value>The number of CALs used.</value>
        public int CalsUsed { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets a value indicating whether the CAL limit has been exceeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the CAL limit has been exceeded; otherwise, <c>false</c>.
        /// </value>
        public bool CalsExceeded { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets a value indicating whether the Concurrent user limit has been counted.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Concurrent User  limit has been counted; otherwise, <c>false</c>.
        /// </value>
        public bool ConcurrentUsersEnabled { get { throw new NotSupportedException(); } }


        /// <summary>
        /// Gets the Concurrent User Count defined by the license.
        /// </summary>
        /// <value>The Concurrent User Count. </value>
        public int ConcurrentUsers { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets the concurrent users limit.
        /// </summary>
        /// <value>The 'number of concurrent user' limit.</value>
        public int ConcurrentUsersLimit { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets the used Concurrent user.
        /// </summary>
        /// <value>The Concurrent user used.</value>
        public int ConcurrentUsersUsed { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets a value indicating whether the Concurrent users limit has been exceeded.
        /// </summary>
        /// <value><c>true</c> if the Concurrent users limit has been exceeded; otherwise, <c>false</c>.</value>
        public bool ConcurrentUsersExceeded { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets the count of hours from now when a concurrent users value is valid.
        /// </summary>
        /// <value>Defined concurrent user hours. </value>
        public int ConcurrentUsersHours { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets the allowed number of CALs that can be redeem in a day
        /// </summary>
        /// <value>The allowed changes times for cal.</value>
        public int AllowedDailyCalChange { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets the number Workflow Editors (WFE).
        /// </summary>
        /// <value>The number of WFEs. Will return -1 if this license instance does not make use of WFEs.</value>
        public int Wfes
        {
            get
            {
                if (!this.WfeEnabled)
                {
                    return -1;
                }

                // WfeEnabled only checks the symbol, so a WFE parameter of another type, or a
                // ranged one, makes cp null and the next line throws.
                var cp = _parameters.FirstOrDefault(p => p.Symbol.Equals("WFE", StringComparison.InvariantCultureIgnoreCase)) as SingleParameter<int>;
                return cp.Value;
            }
        }

        /// <summary>
        /// Gets the used WFEs (workflow editors).
        /// </summary>
        /// <value>The number of WFEs used.</value>
        public int WfesUsed { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets a value indicating whether the WFE limit has been exceeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the WFE limit has been exceeded; otherwise, <c>false</c>.
        /// </value>
        public bool WfesExceeded { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Gets a value indicating whether this license instance is a wfe license with an upper limit of concurrent apps in editing mode
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is wfe]; otherwise, <c>false</c>.
        /// </value>
        public bool WfeEnabled
        {
            get
            {
                // Zero counts as no value here, so WFE = 0 means disabled and Wfes returns -1.
                var parameter = _parameters.Any(p => p.Symbol.Equals("WFE", StringComparison.InvariantCultureIgnoreCase) && p.HasValue);
                return parameter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this license instance represents a time limited product.
        /// </summary>
        /// <value><c>true</c> if the license is limited by time span; otherwise, <c>false</c>.</value>
        public bool TimeLimited
        {
            get
            {
                // Any parameter type counts; a ranged or non-DateTime EndDate makes this true even
                // though DaysToExpire then returns -1.
                return _parameters.Any(p => p.Symbol.Equals("EndDate", StringComparison.InvariantCultureIgnoreCase) && p.HasValue);
            }
        }

        /// <summary>
        /// Gets the days to expire.
        /// </summary>
        /// <value>-1 means unlimited.</value>
        public int DaysToExpire
        {
            get
            {
                if (!this.TimeLimited)
                {
                    return -1;
                }

                // Reached only when an EndDate with a value exists, but the cast still yields null
                // for a ranged or differently typed parameter.
                var endDateParam = _parameters.FirstOrDefault(p => p.Symbol.Equals("EndDate", StringComparison.InvariantCultureIgnoreCase)) as SingleParameter<DateTime>;
                if (endDateParam != null && endDateParam.HasValue)
                {
                    // An end date already passed gives 0, the same calendar day gives 1, otherwise
                    // days rounded up.
                    return endDateParam.Value.CalculateDaysDifferenceWithCelling(DateTime.UtcNow);
                }

                return -1;
            }
        }

        /// <summary>
        /// Gets the number of farm users defined in the license.
        /// </summary>
        /// <value>The farm users.</value>
        public int FarmUsers
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Gets the number of farm users that are used.
        /// </summary>
        /// <value>The farm users used.</value>
        public int FarmUsersUsed
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets a value indicating whether the farm user limit has been exceeded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the farm user limit has been exceeded; otherwise, <c>false</c>.
        /// </value>
        public bool FarmUserEnabled
        {
            get
            {
                var parameter = _parameters.Any(p => p.Symbol.Equals("FarmUserCountLimit", StringComparison.InvariantCultureIgnoreCase) && p.HasValue);
                return parameter;
            }
        }

        /// <summary>
        /// Gets the deployment count.
        /// </summary>
        /// <value>The deployment count defined in the license.</value>
        public int DeploymentCount
        {
            get
            {
                // Checks presence first so the cast below is only tried on a DeploymentCount with
                // a non-zero value.
                if (_parameters.Any(p => p.Symbol.Equals("DeploymentCount", StringComparison.InvariantCultureIgnoreCase) && p.HasValue))
                {
                    var param = _parameters.FirstOrDefault(p => p.Symbol.Equals("DeploymentCount", StringComparison.InvariantCultureIgnoreCase)) as SingleParameter<int>;
                    // Values below one are raised to one, so a license always allows at least one
                    // deployment.
                    if (param.Value < 1)
                    {
                        return 1;
                    }

                    return param.Value;
                }

                // Missing or zero DeploymentCount defaults to a single deployment.
                return 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [actions execution limit enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [actions execution limit enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool ActionsExecutionLimitEnabled
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the actions execution limit.
        /// </summary>
        /// <value>The actions execution limit.</value>
        public int ActionsExecutionLimit
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the actions execution timespan.
        /// </summary>
        /// <value>The actions execution timespan.</value>
        public int ActionsExecutionTimespan
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Gets the actions executed.
        /// </summary>
        /// <value>The actions executed.</value>
        public int ActionsExecuted
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Gets a value indicating whether [actions execution limit exceeded].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [actions execution limit exceeded]; otherwise, <c>false</c>.
        /// </value>
        public bool ActionsExecutionLimitExceeded
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Notices the actions excution.
        /// </summary>
        /// <param name="actionsCount">The actions count.</param>
        /// <param name="username">The username.</param>
        public void NoticeActionsExcution(uint actionsCount = 1, string username = null)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Also used by the public constructor; all strings start empty so serialized XML never
        /// carries null for them.
        /// </summary>
        private License()
        {
            _parameters = new Collection<IParameter>();
            _licenses = new Collection<ILicense>();

            Id = string.Empty;
            Name = string.Empty;
            InternalName = string.Empty;
            SolutionTemplateIdentifier = string.Empty;
            SolutionTemplateName = string.Empty;
            ProductIdentifier = string.Empty;
        }

        public License(string id)
            : this()
        {
            Id = id;
        }

        /// <summary>
        /// Gets the specified parameter's value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>The parameter value to be converted or null if parameter not found.</returns>
        public object GetParameterValue(string parameterName)
        {
            object value = null;

            // Uses an ordinal, case-sensitive match, unlike the properties above; the first match
            // wins when symbols repeat.
            var param = _parameters.FirstOrDefault(p => p.Symbol == parameterName);
            if (param != null)
            {
                // based on the underlying type of the parameter, we convert the string-based value to the desired type
                if (param.DataType == typeof(int))
                {
                    // Ranged parameters report only MinValue; MaxValue is never returned from
                    // here.
                    if (param is ISingleParameter<int>)
                    {
                        value = ((ISingleParameter<int>)param).Value;
                    }
                    else if (param is IRangeParameter<int>)
                    {
                        value = ((IRangeParameter<int>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(double))
                {
                    if (param is ISingleParameter<double>)
                    {
                        value = ((ISingleParameter<double>)param).Value;
                    }
                    else if (param is IRangeParameter<double>)
                    {
                        value = ((IRangeParameter<double>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(float))
                {
                    if (param is ISingleParameter<float>)
                    {
                        value = ((ISingleParameter<float>)param).Value;
                    }
                    else if (param is IRangeParameter<float>)
                    {
                        value = ((IRangeParameter<float>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(decimal))
                {
                    if (param is ISingleParameter<decimal>)
                    {
                        value = ((ISingleParameter<decimal>)param).Value;
                    }
                    else if (param is IRangeParameter<decimal>)
                    {
                        value = ((IRangeParameter<decimal>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(bool))
                {
                    if (param is ISingleParameter<bool>)
                    {
                        value = ((ISingleParameter<bool>)param).Value;
                    }
                    else if (param is IRangeParameter<bool>)
                    {
                        value = ((IRangeParameter<bool>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(DateTime))
                {
                    if (param is ISingleParameter<DateTime>)
                    {
                        // Only DateTime single values check HasValue, so DateTime.MinValue comes
                        // back as null while other types return their default, such as 0 or false.
                        if (param.HasValue)
                        {
                            value = ((ISingleParameter<DateTime>)param).Value;
                        }
                        else
                        {
                            value = null;
                        }
                    }
                    else if (param is IRangeParameter<DateTime>)
                    {
                        value = ((IRangeParameter<DateTime>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(TimeSpan))
                {
                    if (param is ISingleParameter<TimeSpan>)
                    {
                        value = ((ISingleParameter<TimeSpan>)param).Value;
                    }
                    else if (param is IRangeParameter<TimeSpan>)
                    {
                        value = ((IRangeParameter<TimeSpan>)param).MinValue;
                    }
                }
                else if (param.DataType == typeof(string))
                {
                    if (param is ISingleParameter<string>)
                    {
                        value = ((ISingleParameter<string>)param).Value;
                    }
                    else if (param is IRangeParameter<string>)
                    {
                        value = ((IRangeParameter<string>)param).MinValue;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the types which are used in the Output xml file.
        /// </summary>
        /// <returns>Array of types in output xml.</returns>
        public static Type[] GetTypes()
        {
            // Listed as known types so DataContractSerializer can write and read the parameters
            // held as IParameter; uint is listed here but GetParameterValue has no branch for it
            // and returns null.
            var result = new Type[] {	typeof(SingleParameter<int>), typeof(SingleParameter<double>), typeof(SingleParameter<float>),
										typeof(SingleParameter<decimal>), typeof(SingleParameter<uint>), typeof(SingleParameter<bool>),
										typeof(SingleParameter<DateTime>), typeof(SingleParameter<string>), typeof(SingleParameter<TimeSpan>),
										typeof(RangeParameter<int>), typeof(RangeParameter<double>), typeof(RangeParameter<float>),
										typeof(RangeParameter<decimal>), typeof(RangeParameter<uint>), typeof(RangeParameter<bool>),
										typeof(RangeParameter<DateTime>), typeof(RangeParameter<string>), typeof(RangeParameter<TimeSpan>)};

            return result;
        }

        /// <summary>
        /// Determines whether [is license valid for the [currentUser] specified.
        /// </summary>
        /// <param name="userName">The current user (using impersonation).</param>
        /// <returns><c>true</c> if [is license valid for the [currentUser] specified; otherwise, <c>false</c>.</returns>
        public bool IsValid(string userName)
        {
            throw new NotSupportedException();
        }
    }
}
