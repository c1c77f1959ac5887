/*
 * Parses a string as a Guid, reporting failure by returning false with Guid.Empty instead of
 * throwing.
 */
using System;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
	public static class ParameterValidator
	{
		public static bool IsGuid(string s, out Guid result)
		{
			try
			{
				result = new Guid(s);
				return true;
			}
			catch (SystemException)
			{
				result = Guid.Empty;
				return false;
			}
		}

	}
}
