using System;
using SmartAssembly;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    /// <summary>
	/// Provides a single parameter, such as <c>Cal=5</c>
	/// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    internal interface ISingleParameter<T> : IParameter where T : IComparable
    {
        /// <summary>
        /// The constant value of this parameter
        /// </summary>
        T Value { get; set; }
    }
}
