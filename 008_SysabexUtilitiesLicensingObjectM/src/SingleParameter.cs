using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using SmartAssembly;

    /// <summary>
	/// Provides a single parameter, such as <c>Cal=5</c>
	/// </summary>
    [DataContract(Namespace = "")]
    [KnownType("GetTypes")]
    [DoNotObfuscateType]
    [DoNotPruneType]
    internal class SingleParameter<T> : ISingleParameter<T>, ICloneable where T : IComparable
    {
        /// <summary>
        /// Serialized as "TypeName" and read back by DataType; renaming the element breaks existing
        /// XML.
        /// </summary>
        [DataMember(Name = "TypeName")]
        private string _typeName = string.Empty;

        /// <summary>
        /// The symbol this parameter is identified by
        /// </summary>
        [DataMember]
        public string Symbol { get; private set; }

        /// <summary>
        /// The constant value of this parameter
        /// </summary>
        [DataMember]
        public T Value
        {
            get;
            set;
        }

        /// <summary>
        /// True if the object holds a value. False if it does not (that means, the value is null - or - in one of the ranges)
        /// </summary>
        public bool HasValue
        {
            get
            {
                // A value equal to default(T), such as 0, false or DateTime.MinValue, counts as no
                // value.
                return !EqualityComparer<T>.Default.Equals(this.Value, default(T));
            }
        }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public Type DataType
        {
            get
            {
                // Type.GetType only resolves core type names like "System.Int32" without an
                // assembly name; an empty name from deserialized XML gives null.
                return Type.GetType(this._typeName);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleParameter&lt;T&gt;"/> class.
        /// </summary>
        private SingleParameter()
        {
            this._typeName = string.Empty;

            this.Symbol = string.Empty;
            this.Value = default(T);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleParameter&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        public SingleParameter(string symbol)
            : this()
        {
            // typeof(T).ToString() gives a name such as "System.Int32", which DataType turns back
            // into the type.
            this._typeName = typeof(T).ToString();

            this.Symbol = symbol;
            this.Value = default(T);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleParameter&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="value">The value.</param>
        public SingleParameter(string symbol, T value)
            : this(symbol)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets the types which are used in the Output xml file.
        /// </summary>
        /// <returns>Array of types in output xml.</returns>
        public static Type[] GetTypes()
        {
            Type[] result = new Type[] { typeof(SingleParameter<T>) };
            return result;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Goes through the public constructor, so the clone's type name comes from T, not from
            // the source's stored name.
            var cloned = new SingleParameter<T>(this.Symbol, this.Value);
            return cloned;
        }
    }
}
