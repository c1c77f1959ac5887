/*
 * Holds provisioning field entries in a list in which names are unique without regard to case. The
 * first entry added for a name is kept, and later entries with the same name are ignored. Find and
 * FindIndex use the same case-insensitive match.
 */
using System;
using System.Collections.Generic;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public class ProvisioningFieldCollection
    {
        private List<ProvisioningField> _fields{ get; set; }
        public List<ProvisioningField> Fields { get { return _fields; } set { _fields = value; } }
        /// <summary>
        /// Count returns 0 if Fields has been set to null.
        /// </summary>
        public int Count { get { return _fields == null ? 0 : _fields.Count; } }
        
        public ProvisioningFieldCollection()
        {
            _fields = new List<ProvisioningField>();
        }

        public void Add(string name, ProvisioningFieldType fieldType)
        {
            Add(new ProvisioningField(name, fieldType));
        }

        public void Add(ProvisioningField item)
        {
            // Null items are ignored.
            if(item == null) { return; }

            if (_fields.FindIndex(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)) < 0)
            {
                _fields.Add(item);
            }
        }

        /// <summary>
        /// Returns null when no field has that name; FindIndex returns -1.
        /// </summary>
        public ProvisioningField Find(string name)
        {
            return _fields.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public int FindIndex(string name)
        {
            return _fields.FindIndex(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
