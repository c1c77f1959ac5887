/*
 * Supplies the MajorMinorVersion parameter. GetValue reads no version and always stores and
 * returns the fixed two-part text "X.X". It therefore cannot throw, unlike the parameters that
 * read machine or farm data.
 */
using System;
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters.Versions
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal sealed class MajorMinorVersionParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.MajorMinorVersion;
        private String value = String.Empty;

        public MajorMinorVersionParameter() { }

        /// <summary>
        /// Returns the parameter value as a string.
        /// </summary>
        /// <returns>Parameter value as a string.</returns>
        public string GetValue()
        {
            value = "X.X";
            return value;
        }
    }
}
