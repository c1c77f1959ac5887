namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using System;
    using SmartAssembly;

    /// <summary>
    /// This class defines a license key.
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    internal class LicenseKey
    {
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public int Version { get; private set; }
        /// <summary>
        /// Gets the contents.
        /// </summary>
        /// <value>The contents.</value>
        public string Contents { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKey"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="contents">The contents.</param>
        public LicenseKey(int version, string contents)
        {
            // Both values are stored as given with no validation.
            this.Version = version;
            this.Contents = contents;
        }
    }
}
