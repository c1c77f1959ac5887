/*
 * Supplies the operating system description as the OSVersion parameter. GetValue reads
 * Environment.OSVersion and returns its VersionString, which joins platform, version number and
 * service pack into one text. Any failure is wrapped in ClientLicensingException with code 11072.
 */
using System;
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]
    internal sealed class OsVersionParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.OSVersion;
        private String value = String.Empty;

        public OsVersionParameter() { }

        public string GetValue()
        {
            try
            {
                System.OperatingSystem os = System.Environment.OSVersion;
                value = os.VersionString;
            }
            catch (Exception ex)
            {
                throw new ClientLicensingException(11072, string.Empty, ex);
            }
            return value;
        }
    }
}
