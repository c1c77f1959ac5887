using System;
using Sysabex.Framework45.Extensions;

namespace Sysabex.Framework45
{
  /// <summary>
  /// a generic exception factory.
  /// </summary>
  /// <typeparam name="T">An enumeration object to add an expection-type.</typeparam>
  /// <typeparam name="V">type of a value to add to the exception.</typeparam>
  public class DPExceptionFactory<T, V> where T : struct, IConvertible
  {
    /// <summary>
    /// Raised, when an exception created.
    /// </summary>
    public event EventHandler<DPException<T, V>> ExceptionCreated;

    /// <summary>
    /// Creates an exception.
    /// </summary>
    public DPException<T, V> Create()
    {
      // Every Create overload raises ExceptionCreated before returning, so handlers see the
      // exception before the caller throws it.
      DPException<T, V> dpException = new DPException<T, V>();
      OnExceptionCreated(dpException);
      return dpException;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, params object[] parameters)
    {
      var exception = new DPException<T,V>(message, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="type">exception type</param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, T type, params object[] parameters)
    {
      var exception = new DPException<T, V>(message, type, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="value">Value of the exception</param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, V value, params object[] parameters)
    {
      // The type is passed as Default explicitly, which gives the same Type as the constructors
      // that choose it themselves.
      var exception = new DPException<T, V>(message, EnumUtility.Default<T>(), value, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="value">Value of the exception.</param>
    /// <param name="parameters"></param>
    /// <param name="type">exception type</param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, T type, V value, params object[] parameters)
    {
      var exception = new DPException<T, V>(message, type, value, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="type">exception type</param>
    /// <param name="value">Value of the exception</param>
    /// <param name="innerException">Exception to add.</param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, T type, V value, Exception innerException, params object[] parameters)
    {
      var exception = new DPException<T, V>(message, type, value, innerException, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="value">Value of the exception</param>
    /// <param name="innerException">Exception to add.</param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, V value, Exception innerException, params object[] parameters)
    {
      DPException<T, V> exception = new DPException<T, V>(message, value, innerException, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Creates the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="type">exception type</param>
    /// <param name="innerException">Exception to add.</param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public DPException<T, V> Create(string message, T type, Exception innerException, params object[] parameters)
    {
      DPException<T, V> exception = new DPException<T, V>(message, type, innerException, parameters);
      OnExceptionCreated(exception);
      return exception;
    }

    /// <summary>
    /// Called, when a exception created.
    /// </summary>
    /// <param name="exception">The exception.</param>
    protected void OnExceptionCreated(DPException<T, V> exception)
    {
      // Copying the delegate first means a handler removed on another thread between the check and
      // the call cannot cause a NullReferenceException.
      EventHandler<DPException<T, V>> h = ExceptionCreated;

      if (h != null)
      {
        // A handler that throws stops Create from returning the exception, and the handler's
        // exception reaches the caller instead.
        h(this, exception);
      }
    }
  }
}
