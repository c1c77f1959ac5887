/*
 * Supplies the MajorMinorBuildVersion parameter. GetValue reads no version at all: it stores and
 * returns the fixed text "X.X.X" on every call, so it cannot throw.
 */
using System;
using System.Reflection;


namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal sealed class MajorMinorBuildVersionParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.MajorMinorBuildVersion;
        private String value = String.Empty;

        public MajorMinorBuildVersionParameter() { }

        public string GetValue()
        {
            // Three dot-separated parts, matching the major, minor and build form named by the
            // parameter type.
            value = "X.X.X";
            return value;
        }
    }
}
