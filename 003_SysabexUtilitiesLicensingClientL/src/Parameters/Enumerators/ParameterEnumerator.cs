/*
 * Non-generic enumerator over a snapshot of a parameter list. The constructor copies the list's
 * references into an array, so later changes to the list don't affect an enumeration already under
 * way. A cursor starts at -1 and MoveNext advances it.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters.Enumerators
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal class ParameterEnumerator : IEnumerator
    {
        public Interfaces.IParameter[] _parameters;

        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public ParameterEnumerator(System.Collections.Generic.List<Interfaces.IParameter> parameterList)
        {
            _parameters = new Interfaces.IParameter[parameterList.Count];
            parameterList.CopyTo(_parameters, 0);
        }

        /// <summary>
        /// With two items, the first two calls return true (positions 0 and 1) and the third
        /// returns false (position 2). Further calls keep incrementing and keep returning false.
        /// </summary>
        public bool MoveNext()
        {
            position++;
            return (position < _parameters.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        public object Current
        {
            get
            {
                try
                {
                    // Before the first MoveNext (position -1) or past the end, the array access
                    // throws. The exception is rethrown as InvalidOperationException, which is
                    // what IEnumerator.Current callers expect.
                    return _parameters[position];
                }
                catch (IndexOutOfRangeException ex)
                {
                    throw new InvalidOperationException("Index was out of range.", ex);
                }
            }
        }
    }
}
