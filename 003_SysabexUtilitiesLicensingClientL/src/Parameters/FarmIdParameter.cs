/*
 * Supplies the local SharePoint farm's identifier as the FarmID parameter. GetValue reads
 * SPFarm.Local on every call, stores the Guid's string form in value and returns it.
 */
using System;
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal sealed class FarmIdParameter : Interfaces.IParameter
    {
        public ParameterTypes ParameterType { get { return parameterType; } }
        private ParameterTypes parameterType = ParameterTypes.FarmID;
        private String value = String.Empty;

        public FarmIdParameter(){}

        public string GetValue()
        {
            try
            {
                Microsoft.SharePoint.Administration.SPFarm farm = Microsoft.SharePoint.Administration.SPFarm.Local;
                value = farm.Id.ToString();
            }
            catch (Exception ex)
            {
                // Any exception from reading the farm, including a NullReferenceException when
                // Local is null, is wrapped with code 11074.
                throw new ClientLicensingException(11074, string.Empty, ex);
            }
            return value;
        }
    }
}
