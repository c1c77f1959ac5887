/*
 * Declares two static string-to-int dictionaries, both starting as null.
 */
using System.Collections.Generic;

internal class KeyTables
{
    internal static Dictionary<string, int> PrimaryKeys = null;
    internal static Dictionary<string, int> SecondaryKeys = null;
}
