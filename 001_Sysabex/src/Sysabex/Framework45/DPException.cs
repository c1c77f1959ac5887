/*
 * Builds exceptions that carry a category T and a payload V, exposing both as read-only properties
 * and also writing them into Message. The constructors are internal, so outside this assembly
 * instances come from DPExceptionFactory. Each constructor that takes a message passes it through
 * a CreateMessage overload, which fills its placeholders from parameters when there are enough of
 * them and then prefixes the category. A constructor given no category uses
 * EnumUtility.Default<T>(), which picks the member named None, else the member with value 0, else
 * the first declared name.
 */
using System;
using System.Runtime.Serialization;
using Sysabex.Framework45.Extensions;

namespace Sysabex.Framework45
{
  /// <summary>
  /// Base class for all exceptions.
  /// </summary>
  /// <typeparam name="T">An enumeration object to add an expection-type.</typeparam>
  /// <typeparam name="V">type of a value to add to the exception.</typeparam>
  [Serializable]
  public class DPException<T, V> : Exception
            where T : struct, IConvertible
  {
    /// <summary>
    /// Getter for value type.
    /// </summary>
    public T Type { get; private set; }

    /// <summary>
    /// Getter for value.
    /// </summary>
    public V Value { get; private set; }

    /// <summary>
    /// Creates an DPException
    /// </summary>
    internal DPException()
    {
      // T must be an enum type; for another struct that meets the constraint, such as int,
      // Default<T>() throws InvalidOperationException.
      Type = EnumUtility.Default<T>();
      Value = default(V);
    }

    /// <summary>
    /// Creates an DPException with message
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="parameters"></param>
    internal DPException(string message, params object[] parameters)
      : base(CreateMessage(message, EnumUtility.Default<T>(), parameters))
    {
      Type = EnumUtility.Default<T>();
      Value = default(V);
    }

    internal DPException(string message, T type, params object[] parameters)
    : base(CreateMessage(message, type, parameters))
    {
      Type = type;
      Value = default(V);
    }

    internal DPException(string message, T type, V value, params object[] parameters)
      : base(CreateMessage(message, type, value, parameters))
    { 
      Type = type;
      Value = value;
    }

    internal DPException(string message, Exception innerException, params object[] parameters)
      : base(CreateMessage(message, EnumUtility.Default<T>(), parameters), innerException)
    {
      Type = EnumUtility.Default<T>();
      Value = default(V);
    }

    internal DPException(string message, T dpType, Exception innerException, params object[] parameters)
      : base(CreateMessage(message, dpType, parameters), innerException)
    {
      Type = dpType;
      Value = default(V);
    }

    internal DPException(string message, T dpType, V value, Exception innerException, params object[] parameters)
      : base(CreateMessage(message, dpType, value, parameters), innerException)
    {
      Type = dpType;
      Value = value;
    }

    internal DPException(string message, V value, Exception innerException, params object[] parameters)
      : base(CreateMessage(message, EnumUtility.Default<T>(), value, parameters), innerException)
    {
      Type = EnumUtility.Default<T>();
      Value = value;
    }

    protected DPException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // GetObjectData writes "ModuleType" and "Value" into SerializationInfo; if either entry is
      // missing, GetValue throws SerializationException.
      Type = (T)info.GetValue("ModuleType", typeof(T));
      object value = info.GetValue("Value", typeof(V));

      // Checking for null keeps the cast from unboxing null when V is a value type.
      if (value != null)
      {
        Value = (V)value;
      }
      else { Value = default(V); }
    }

    /// <summary>
    /// The two keys must match those read by the protected constructor, and the stored Type can
    /// only be read back as the same T.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("ModuleType", Type, typeof(T));
      info.AddValue("Value", Value, typeof(V));
    }

    private static string CreateMessage(string message, T type, params object[] parameters)
    {      
      // CheckParameters counts distinct {n} placeholders, so 'Missing {0} in {0}' needs only one
      // argument. For 'Missing {0} in {1}' with just 'id' supplied, two are needed, so formatting
      // is skipped and the braces stay in the text.
      if(message.CheckParameters(parameters))
    	message = string.Format(message, parameters);

      // For type Error and message 'Missing id', the result is ')-: Error Exception - Missing id'.
      message = string.Format(")-: {0} Exception - {1}", type, message);

      return message;
    }
    
    private static string CreateMessage(string message, T type, V value, params object[] parameters)
    {      
      if(message.CheckParameters(parameters))
    	message = string.Format(message, parameters);
      
      // A null value formats as an empty string, so the text then ends in 'Exception value is .'
      message = string.Format(")-: {0} Exception - {1}. Exception value is {2}.", type, message, value);
      
      return message;
    }
  }
}
