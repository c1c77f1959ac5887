/*
 * Supplies the computer's name as the MachineName parameter. GetValue rereads
 * Environment.MachineName on each call and overwrites value. Environment.MachineName throws
 * InvalidOperationException when the name can't be obtained, and that failure is wrapped with code
 * 11071.
 */
using System;
using System.Reflection;


namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal sealed class MachineNameParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.MachineName;
        private String value = String.Empty;

        public MachineNameParameter() { }

        public string GetValue()
        {
            try
            {
                value = System.Environment.MachineName;
            }
            catch (Exception ex)
            {
                throw new ClientLicensingException(11071, string.Empty, ex);
            }
            return value;
        }
    }
}
