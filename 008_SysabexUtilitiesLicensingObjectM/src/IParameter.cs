namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using System;
    using SmartAssembly;

    /// <summary>
    /// Provides a parameter of the license.
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    public interface IParameter : ICloneable
    {
        /// <summary>
        /// The underlying data type of <c>Value</c>
        /// </summary>
        Type DataType { get; }

        /// <summary>
        /// The symbol this parameter is identified by (=its name, such as <c>"Cal"</c>)
        /// </summary>
        string Symbol { get; }
        /// <summary>
        /// True if this object holds a value. False if it does not (that means, the value is null, or - in all ranges)
        /// </summary>
        bool HasValue { get; }
    }
}
