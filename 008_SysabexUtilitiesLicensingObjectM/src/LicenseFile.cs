using System;
using System.Runtime.Serialization;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using SmartAssembly;

    /// <summary>
    /// This class defines the license file content itself.
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    [DataContract(Namespace="")]
    [KnownType("GetTypes")]
    internal class LicenseFile
    {
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        [DataMember]
        public int Version { get; private set; }
        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <value>The license.</value>
        [DataMember]
        public License License { get; private set; }

        /// <summary>
        /// Reached only through the public constructor, since deserialization bypasses
        /// constructors.
        /// </summary>
        private LicenseFile()
        {
            this.Version = 0;
            this.License = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseFile"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="license">The license.</param>
        public LicenseFile(int version, License license)
            : this()
        {
            this.Version = version;
            this.License = license;
        }

        /// <summary>
        /// Gets the types which are used in the Output xml file.
        /// </summary>
        /// <returns>Array of types in output xml.</returns>
        public static Type[] GetTypes()
        {
            // License is declared so DataContractSerializer accepts it where only ILicense is seen
            // in the graph.
            var result = new Type[] { typeof(License), 
                                      typeof(ILicense) };

            return result;
        }
    }
}
