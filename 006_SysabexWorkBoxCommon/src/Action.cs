/*
 * Holds a named action with title, description, lists of included and excluded users, and input
 * fields whose name, title, value and type are plain strings.
 */
using System;
using System.Collections.Generic;

namespace Sysabex.WorkBox.Common
{
    public sealed class Action
    {
        public string Name;
        public string Title;
        public string Description;
        public List<string> ForUsers;
        public List<string> NotForUsers;
        public List<Field> Fields;

        /// <summary>
        /// All three lists start empty, so callers can add to them without null checks.
        /// </summary>
        public Action()
        {
            ForUsers = new List<string>();
            NotForUsers = new List<string>();
            Fields = new List<Field>();
        }
        public sealed class Field
        {
            public string FieldName;
            public string FieldTitle;
            public string FieldValue;
            public string FieldType;

            public Field() { }
        }
    }
}
