/*
 * A list of licensing parameters that holds at most one entry per ParameterTypes value. Add,
 * Insert and the int indexer setter check the incoming type with a linear scan and throw
 * InvalidOperationException on a duplicate. A second indexer looks entries up by type. Removal and
 * the remaining IList members pass through to the wrapped List. Generic enumeration uses the
 * List's own enumerator, while non-generic enumeration goes through a ParameterEnumerator built
 * from a copy.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Reflection;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Parameters
{
    [Obfuscation(Feature = "substitute symbol names with Unicode characters", ApplyToMembers = false, Exclude = true)]    
    internal sealed class ParameterList : IList<Interfaces.IParameter>
    {
        List<Interfaces.IParameter> internalList;

        /// <summary>
        /// Returns the entry whose ParameterType matches, or null when there is none. On a hit the
        /// list is scanned twice, once to test and once to fetch.
        /// </summary>
        public Interfaces.IParameter this[ParameterTypes type]
        {
            get
            {
                if (InternalFind(type) == -1)
                {
                    return null;
                }
                else
                {
                    return internalList[InternalFind(type)];
                }
            }
        }

        #region List

        public ParameterList()
        {
            internalList = new List<Interfaces.IParameter>();
        }

        public int IndexOf(Interfaces.IParameter item)
        {
            return internalList.IndexOf(item);
        }

        /// <summary>
        /// A duplicate type is refused whatever the position. Otherwise List.Insert checks the
        /// index and throws ArgumentOutOfRangeException below 0 or above Count. A null item throws
        /// NullReferenceException when its ParameterType is read.
        /// </summary>
        public void Insert(int index, Interfaces.IParameter item)
        {
            if (InternalFind(item.ParameterType) == -1)
            {
                internalList.Insert(index, item);
            }
            else
            {
                string info = string.Format("Parameter of '{0}' type is already defined on the parameters list. You can add only one parameter of a given type to the parameters list.", item.ParameterType);
                throw new InvalidOperationException(info);
            }
        }

        public void RemoveAt(int index)
        {
            internalList.RemoveAt(index);
        }

        public Interfaces.IParameter this[int index]
        {
            get
            {
                return internalList[index];
            }
            set
            {
                // Replacement is allowed when the type is absent or already sits in this slot. For
                // example, writing a MachineName over the MachineName at index 2 passes, but
                // writing it to index 0 throws.
                if ((InternalFind(value.ParameterType) == -1) || (InternalFind(value.ParameterType) == index))
                {
                    internalList[index] = value;
                }
                else
                {
                    string info = string.Format("Parameter of '{0}' type is already defined on the parameters list. You can add only one parameter of a given type to the parameters list.", value.ParameterType);
                    throw new InvalidOperationException(info);
                }
            }
        }
        #endregion
        #region Collection

        /// <summary>
        /// Appends only when no entry of the same type exists, keeping the one-per-type rule that
        /// InternalFind relies on.
        /// </summary>
        public void Add(Interfaces.IParameter item)
        {
            if (InternalFind(item.ParameterType) == -1)
            {
                internalList.Add(item);
            }
            else
            {
                string info = string.Format("Parameter of '{0}' type is already defined on the parameters list. You can add only one parameter of a given type to the parameters list.", item.ParameterType);
                throw new InvalidOperationException(info);
            }

        }

        public void Clear()
        {
            internalList.Clear();
        }

        /// <summary>
        /// Matches by the item's Equals, not by ParameterType; use this[type] or RemoveByType for
        /// lookups by type.
        /// </summary>
        public bool Contains(Interfaces.IParameter item)
        {
            return internalList.Contains(item);
        }

        public void CopyTo(Interfaces.IParameter[] array, int arrayIndex)
        {
            internalList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return internalList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Interfaces.IParameter item)
        {
            return internalList.Remove(item);
        }
        #endregion
        #region IEnumerator

        /// <summary>
        /// This enumerator is live over the list and throws InvalidOperationException if the list
        /// changes mid-loop. The non-generic path below enumerates a copy instead.
        /// </summary>
        public IEnumerator<Interfaces.IParameter> GetEnumerator()
        {
            return internalList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerators.ParameterEnumerator(internalList);
        }
        #endregion        

        /// <summary>
        /// Removes the single entry of the given type. Returns true when one was removed and false
        /// when that type was not listed.
        /// </summary>
        public bool RemoveByType(ParameterTypes parameterType)
        {
            int index = InternalFind(parameterType);
            if (index != -1)
            {
                internalList.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first index holding the given type, or -1. Because every adding path keeps
        /// types unique, the first match is the only match.
        /// </summary>
        private int InternalFind(ParameterTypes type)
        {
            int result = -1;
            for (int i = 0; i < internalList.Count; i++)
            {
                if (internalList[i].ParameterType == type)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }
    }
}
