/*
 * Supplies the MajorVersion parameter. GetValue always stores and returns the fixed single-part
 * text "X" and reads nothing from the machine, so unlike the other parameters it has no exception
 * path.
 */
using System;
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]
    internal sealed class MajorVersionParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.MajorVersion;
        private String value = String.Empty;

        public MajorVersionParameter() { }

        public string GetValue()
        {
            value = "X";
            return value;
        }
    }
}
