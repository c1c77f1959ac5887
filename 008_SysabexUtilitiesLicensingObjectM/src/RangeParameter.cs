using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartAssembly;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    /// <summary>
    /// Provides a ranged parameter such as <c>Cal=5..20</c>
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType("GetTypes")]
    [DoNotObfuscateType]
    [DoNotPruneType]
    internal class RangeParameter<T> : IRangeParameter<T> where T : IComparable
    {
        [DataMember(Name = "TypeName")]
        private string _typeName = string.Empty;
        /// <summary>
        /// Gets or sets the symbol.
        /// </summary>
        /// <value>The symbol.</value>
        [DataMember]
        public string Symbol { get; set; }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public Type DataType
        {
            get
            {
                return Type.GetType(this._typeName);
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        [DataMember]
        public T MinValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        [DataMember]
        public T MaxValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has value.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has value; otherwise, <c>false</c>.
        /// </value>
        public bool HasValue
        {
            get
            {
                // The range counts as set when either bound differs from default(T), so 0..0 is
                // treated as empty while 0..5 is set.
                return (!EqualityComparer<T>.Default.Equals(this.MinValue, default(T)) || !EqualityComparer<T>.Default.Equals(this.MaxValue, default(T)));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeParameter&lt;T&gt;"/> class.
        /// </summary>
        private RangeParameter()
        {
            this._typeName = string.Empty;
            this.Symbol = string.Empty;
            this.MinValue = default(T);
            this.MaxValue = default(T);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeParameter&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        public RangeParameter(string symbol)
            : this()
        {
            // Same type name rule as SingleParameter, read back by DataType.
            this._typeName = typeof(T).ToString();
            this.Symbol = symbol;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeParameter&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        public RangeParameter(string symbol, T minValue, T maxValue)
            : this(symbol)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
        }

        /// <summary>
        /// Gets the types which are used in the Output xml file.
        /// </summary>
        /// <returns>Array of types in output xml.</returns>
        public static Type[] GetTypes()
        {
            Type[] result = new Type[] { typeof(RangeParameter<T>) };
            return result;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Rebuilt through the constructor with the same symbol and bounds.
            var cloned = new RangeParameter<T>(this.Symbol, this.MinValue, this.MaxValue);
            return cloned;
        }
    }
}
