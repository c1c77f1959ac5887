/*
 * Supplies the number of logical processors the runtime reports as the ProcessorCount parameter,
 * in decimal text; for example, eight processors give "8". Any failure is wrapped in
 * ClientLicensingException with code 11073.
 */
using System;
using System.Reflection;


namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal sealed class ProcessorCountParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.ProcessorCount;
        private String value = String.Empty;

        public ProcessorCountParameter() { }

        public string GetValue()
        {
            try
            {
                value = System.Environment.ProcessorCount.ToString();
            }
            catch (Exception ex)
            {
                throw new ClientLicensingException(11073, string.Empty, ex);
            }
            return value;
        }
    }
}
