using System;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using SmartAssembly;
    using System.Security.Cryptography;

    /// <summary>
    /// This class defines a farm key.
    /// </summary>
    [DoNotObfuscate]
    [DoNotPruneType]
    internal class FarmKey
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { [DoNotObfuscate] get; private set; }
        /// <summary>
        /// Gets the farm id.
        /// </summary>
        /// <value>The farm id.</value>
        public Guid FarmId { [DoNotObfuscate] get; private set; }
        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp { [DoNotObfuscate] get; private set; }
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public int Version { [DoNotObfuscate] get; private set; }
        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public string Parameters { [DoNotObfuscate] get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FarmKey"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="farmId">The farm id.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        private FarmKey(string key, Guid farmId, DateTime timeStamp, int version, string parameters)
        {
            this.Key = key;
            this.FarmId = farmId;
            this.TimeStamp = timeStamp;
            this.Version = version;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Gets the clear key.
        /// </summary>
        /// <returns></returns>
        [DoNotObfuscate]
        internal string GetClearKey()
        {
            // Built only from FarmId and TimeStamp; Key, Version and Parameters play no part in
            // the clear key.
            return CreateClearKey(this.FarmId, this.TimeStamp);
        }

        /// <summary>
        /// Creates the clear key.
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <returns></returns>
        [DoNotObfuscate]
        internal static string CreateClearKey(Guid farmId, DateTime timeStamp)
        {
            // The "D" format always yields five hyphen-separated groups, so parts[0] to parts[4]
            // exist and the result interleaves them with year, month, day, hour and minute.
            string[] parts = farmId.ToString("D").Split('-');
            // Date fields are written without padding, so 2024-03-05 09:07 gives
            // "...-2024-...-3-...-5-...-9-...-7"; seconds and the DateTimeKind are dropped, and
            // two timestamps in the same minute give the same clear key.
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}", parts[0], timeStamp.Year, parts[1], timeStamp.Month, parts[2], timeStamp.Day, parts[3], timeStamp.Hour, parts[4], timeStamp.Minute);
        }

        /// <summary>
        /// Creates the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="farmId">The farm id.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        internal static FarmKey Create(string key, Guid farmId, DateTime timeStamp, int version, string parameters)
        {
            // The constructor is private, so this factory is the only way to build a FarmKey and
            // it stores the values as given without checks.
            var ret = new FarmKey(key, farmId, timeStamp, version, parameters);
            return ret;
        }
    }
}
