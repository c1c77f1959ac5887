using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysabex.Framework45
{
  /// <summary>
  /// Provides a neat and type safe way to work with enumerations in c#. 
  /// <a href="http://aspnet.4guysfromrolla.com/articles/101107-1.aspx">Inspired by Extensions to .NET</a>
  /// </summary>
  public static class EnumUtility
  {
    //Validates the T generic is of enumeration type. If not throws an InvalidOperationException
    public static void ValidateEnumType<T>()
    {
      if (!IsEnum<T>())
      {
        throw new InvalidOperationException(String.Format("{0} is not an Enum type. Only enumeration types are supported.", typeof (T)));
      }
    }

    //Returns whether the T generic is of enumeration type
    public static bool IsEnum<T>()
    {
      return typeof (T).IsEnum;
    }

    //Returns a list of names within an enumeration
    public static List<string> GetNames<T>() where T : struct, IConvertible
    {
      return GetNames<T>(validateType: true);
    }

    //Returns a list of values within an enumeration
    public static List<int> GetValues<T>() where T : struct, IConvertible
    {
      return GetValues<T>(validateType: true);
    }

    //Converts a string to the enumeration value
    public static T FromString<T>(string name) where T : struct, IConvertible
    {
      return FromString<T>(name, validateType: true);
    }

    //Converts an int to the enumeration value
    public static T FromInt<T>(int value) where T : struct, IConvertible
    {
      return FromInt<T>(value, validateType: true);
    }

    //Returns whether an enumeration has a specific string value
    public static bool HasName<T>(string name) where T : struct, IConvertible
    {
      return HasName<T>(name, validateType: true);
    }

    //Returns whether an enumeration has a specific int value
    public static bool HasValue<T>(int value) where T : struct, IConvertible
    {
      return HasValue<T>(value, validateType: true);
    }

    //Returns the int value of an enulation value
    public static int GetValue<T>(T t) where T : struct, IConvertible
    {
      // Throws OverflowException for an enum whose underlying type holds values outside the int
      // range, such as a large ulong.
      return Convert.ToInt32(t);
    }

    //Returns the default value of the enumeration as defined by this framework
    public static T Default<T>() where T : struct, IConvertible
    {
      //check for "None", can return default of enumeration type
      if (HasName<T>("None"))
      {
        // A member named "None" wins over any member whose value is 0; with None = 5 and Zero = 0,
        // None is returned.
        return FromString<T>("None", validateType: false);
      }

      //check for a 0, then that will be the default
      if (HasValue<T>(0, validateType: false))
      {
        // Only reached when there is no "None" name; an enum with no members at all makes First
        // throw ArgumentOutOfRangeException.
        return FromInt<T>(0, validateType: false);
      }

      //return first component
      return First<T>(validateType: false);
    }

    //Returns the first enumeration value
    public static T First<T>() where T : struct, IConvertible
    {
      // Enum.GetNames sorts by value, not by declaration order, so this is the member with the
      // smallest unsigned value.
      return FromString<T>(GetNames<T>()[0], validateType: false);
    }

    //Returns the a list of enumeration values that are composites of the passed in enumeration
    public static List<T> GetFlags<T>(T flags) where T : struct, IConvertible
    {
      List<T> flaggedValues = new List<T>();
      List<string> names = GetNames<T>();
      T tt;

      // Throws for negative underlying values, so flag enums with negative members are not
      // supported.
      ulong lflags = Convert.ToUInt64(flags);
      foreach (string name in names)
      {
        tt = FromString<T>(name);

        // A zero-valued member is never included, and a composite member such as ReadWrite = 3 is
        // included only when all of its bits are set.
        ulong ltt = Convert.ToUInt64(tt);
        if (ltt != 0 && (ltt & lflags) == ltt)
        {
          flaggedValues.Add(tt);
        }
      }
      return flaggedValues;
    }

    //Returns every item in the enumeration
    public static List<T> GetEnumerations<T>() where T: struct, IConvertible
    {
      List<T> items = new List<T>();

      foreach (string en in GetNames<T>())
      {
        items.Add(FromString<T>(en));
      }
      return items;
    }

    //Returns a list of names in an enumeration
    private static List<string> GetNames<T>(bool validateType) where T: struct, IConvertible
    {
      if (validateType)
      {
        ValidateEnumType<T>();
      }
      
      //Stores all the names of the enumeration into a list
      List<string> names = new List<string>();
      string[] values = Enum.GetNames(typeof(T));
      if (values != null)
        names.AddRange(values);

      return names;
    }

    //Returns a list of values in an enumeration
    private static List<int> GetValues<T>(bool validateType) where T: struct, IConvertible
    {
      if (validateType)
      {
        ValidateEnumType<T>();
      }

      // Each value is converted to int, so an enum with values outside the int range throws
      // OverflowException here.
      return Enum.GetValues(typeof(T)).Cast<object>().Select(v => Convert.ToInt32(v)).ToList();
    }

    //Converts a string name to the value of the enumeration type
    // ex call: Days GetTheDay = EnumUtility.FromString<Days>(someString);
    private static T FromString<T>(string name, bool validateType) where T: struct, IConvertible
    {
      // Matching is ordinal and case-sensitive, so a name that Enum.Parse would accept in another
      // case is rejected.
      if (GetNames<T>(validateType).Contains(name))
      {
        // Parse is only reached for a listed name, so numeric strings and comma-separated flag
        // lists always throw.
        return (T)Enum.Parse(typeof(T), name);
      }
      throw new ArgumentException(String.Format("'{0} is not a valid name in enumeration {1}.", name, typeof(T)), "name");
    }

    //Converts an int value to the enumeration
    // ex call: Days GetTheDay = EnumUtility.FromInt<Days>(2); 
    private static T FromInt<T>(int value, bool validateType) where T: struct, IConvertible
    {
      // Only declared values pass; a combination of flags that is not itself a member throws
      // ArgumentException.
      if (GetValues<T>(validateType).Contains(value))
      {
        return (T)Enum.ToObject(typeof(T), value);
      }
      throw new ArgumentException(String.Format("'{0} is not a valid value in enumeration {1}.", value, typeof(T)), "value");
    }

    //Returns whether an enumeration has a specific int value
    private static bool HasValue<T>(int value, bool validateType) where T: struct, IConvertible
    {
      if (GetValues<T>(validateType).Contains(value))
      {
        return true;
      }
      return false;
    }

    //Returns whether an enumeration has a specific string value
    private static bool HasName<T>(string name, bool validateType) where T: struct, IConvertible
    {
      if (GetNames<T>(validateType).Contains(name))
      {
        return true;
      }
      return false;
    }

    //Returns the first component
    private static T First<T>(bool validateType) where T: struct, IConvertible
    {
      // The first name only exists when the enum has at least one member; otherwise indexing
      // throws.
      return FromString<T>(GetNames<T>(validateType)[0], validateType);
    }
  }
}
