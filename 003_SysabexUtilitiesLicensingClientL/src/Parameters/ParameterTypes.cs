/*
 * Identifies each kind of licensing parameter. ParameterList keys on these values and accepts at
 * most one parameter of each.
 */
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    public enum ParameterTypes : int
    {
        MachineName = 1,
        OSVersion = 2,
        ProcessorCount = 3,
        MajorVersion = 4,
        MajorMinorVersion = 5,
        MajorMinorBuildVersion = 6,
        FarmID = 7      
    }
}
