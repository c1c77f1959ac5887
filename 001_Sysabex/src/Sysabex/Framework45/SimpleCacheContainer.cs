using System;
using System.Collections.Generic;

namespace Sysabex.Framework45
{
  /// <summary>
  /// Container that provides basic staic chached dictionary.
  /// </summary>
  /// <typeparam name="T1">Type for key.</typeparam>
  /// <typeparam name="T2">Type for value.</typeparam>
  public abstract class SimpleCacheContainer<T1, T2> : IDisposable
  {
    /// <summary>
    ///   <para>Internal cache static Dictionary.</para>
    /// </summary>
    protected static Dictionary<T1, T2> _chachedDictionary = new Dictionary<T1, T2>();

    /// <summary>
    ///   <para>Gets the chached dictionary.</para>
    /// </summary>
    public static Dictionary<T1, T2> ChachedDictionary
    {
      // Hands out the live shared dictionary, not a copy, so changes by callers affect every user
      // of this closed generic type.
      get { return _chachedDictionary; }
    }

    /// <summary>
    ///   <para>Clears the internal cache.</para>
    /// </summary>
    public static void ClearCache()
    {
      // Dispose leaves the dictionary in place, so this is always safe to call.
      _chachedDictionary.Clear();
    }

    /// <summary>
    ///   <para>Dispose the chached (internal) Dictionary</para>
    /// </summary>
    public void Dispose()
    {
      // The field is static, so disposing any one instance empties the cache for every instance
      // of the same T1 and T2.
      if (_chachedDictionary != null)
      {
        ClearCache();
      }
      // The shared dictionary stays available, empty, for the other instances of this T1 and T2.
      _chachedDictionary = _chachedDictionary ?? new Dictionary<T1, T2>();
    }
  }
}
