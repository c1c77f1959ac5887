using System;
using SmartAssembly;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    /// <summary>
    /// Provides a ranged parameter such as <c>Cal=5..20</c>
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    internal interface IRangeParameter<T> : IParameter where T : IComparable
    {
        /// <summary>
        /// The minimum value for this range
        /// </summary>
        T MinValue { get; set; }

        /// <summary>
        /// The maximum value for this range
        /// </summary>
        T MaxValue { get; set; }
    }
}
