/*
 * Holds one SharePoint column's protection settings in an XML-serializable form. The constructor
 * seeds them from a live field and, if asked, from the list's role assignments, and Get finds a
 * record by id.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
    public class Field
    {
        [XmlAttribute("Id")]
        public Guid Id { get; set; }
        [XmlAttribute("InternalName")]
        public string InternalName { get; set; }
        [XmlAttribute("ReadOnly")]
        public bool ReadOnly { get; set; }
        [XmlElement("Edit")]
        public Permission Edit { get; set; }
        [XmlElement("Display")]
        public Permission Display { get; set; }
        [XmlElement("Deny")]
        public Permission Deny { get; set; }

        public Field(SPField spField, ISecurableObject spList, bool copyListPermissions) : this()
        {
            Id = spField.Id;
            ReadOnly = spField.ReadOnlyField;
            InternalName = spField.InternalName;

            // Columns whose internal name starts with "WorkBox_" count as read-only even when
            // SharePoint allows editing them.
            if (spField.InternalName.StartsWith("WorkBox_")) ReadOnly = true;

            if (copyListPermissions)
            {
                // Copied list permissions go to Display for read-only columns and to Edit
                // otherwise, never to both.
                if (ReadOnly)
                    Display = new Permission(spList.RoleAssignments);
                else
                    Edit = new Permission(spList.RoleAssignments);
            }
            else
            {
                Display = null;
                Edit = null;
            }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public Field()
        {
        }

        /// <summary>
        /// Scans in order and returns the first field whose Id matches, or null if none does. A
        /// null array throws.
        /// </summary>
        public static Field Get(Field[] fields, Guid id)
        {
            foreach (Field field in fields)
            {
                if (field.Id == id)
                    return field;
            }

            return null;
        }
    }
}
