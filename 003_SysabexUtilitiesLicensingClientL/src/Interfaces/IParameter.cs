/*
 * Contract for one licensing parameter: a fixed type tag plus a method that produces its current
 * string value.
 */
using System;
using Sysabex.Utilities.Licensing.ClientLicensing.Parameters;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Interfaces
{
    public interface IParameter
    {
        ParameterTypes ParameterType { get; }
        String GetValue();
    }
}
