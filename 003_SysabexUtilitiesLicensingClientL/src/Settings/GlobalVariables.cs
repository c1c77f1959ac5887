/*
 * Stores named string settings as items of the SysabexGlobalVariables list on the central
 * administration root web. In each item, the Variable field holds the name, Value holds the
 * setting and Title holds a description. Each public call locates that web and list anew through
 * GetList and finds items with a CAML query in GetItem, so no state is kept between calls. Set
 * falls back to Add for new names, while Add never overwrites an existing one. A missing list
 * makes every method except Exists throw; Exists just returns false.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using Microsoft.SharePoint.Administration;
using Sysabex.Utilities.Licensing.ClientLicensing.Administration;
using Microsoft.SharePoint;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Settings
{
    public static class GlobalVariables
    {
        // methods
        /// <summary>
        /// Determines whether the specified global variable exists.
        /// </summary>
        public static bool Exists(string variable)
        {
            bool result = false;

            var list = GetList();
            if (list != null)
            {
                var item = GetItem(list, variable);
                if (item != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the specified global variable.
        /// </summary>
        public static bool Add(string variable, string value, string description)
        {
            bool result = false;

            var list = GetList();
            if (list != null)
            {
                var fieldTitle = list.Fields.GetFieldByInternalName("Title");
                var fieldVariable = list.Fields.GetFieldByInternalName("Variable");
                var fieldValue = list.Fields.GetFieldByInternalName("Value");

                var item = GetItem(list, variable);
                // An existing item with this name is left untouched and the method returns false,
                // so callers must use Set to change a value.
                if (item == null)
                {
                    item = list.Items.Add();
                    item[fieldVariable.Id] = variable;
                    item[fieldValue.Id] = value;
                    // Title holds the description, which is why Set passes the variable name as
                    // the description when it creates an item.
                    item[fieldTitle.Id] = description;
                    item.Update();

                    result = true;
                }
            }
            else
            {
                throw new System.Exception("List SysabexGlobalVariables cannot be found. Null was returned when trying to access the list.");
            }

            return result;
        }

        /// <summary>
        /// Removes the specified global variable.
        /// </summary>
        public static bool Remove(string variable)
        {
            bool result = false;

            var list = GetList();
            if (list != null)
            {
                var item = GetItem(list, variable);
                if (item != null)
                {
                    item.Delete();
                    // The list is updated after the delete. The result is true only when a
                    // matching item was found and removed.
                    list.Update();

                    result = true;
                }
            }
            else
            {
                throw new System.Exception("List SysabexGlobalVariables cannot be found. Null was returned when trying to access the list.");
            }

            return result;
        }

        /// <summary>
        /// Sets the specified value of the global variable.
        /// </summary>
        public static bool Set(string variable, string value)
        {
            bool result = false;

            var list = GetList();
            if (list != null)
            {
                var fieldTitle = list.Fields.GetFieldByInternalName("Title");
                var fieldVariable = list.Fields.GetFieldByInternalName("Variable");
                var fieldValue = list.Fields.GetFieldByInternalName("Value");

                var item = GetItem(list, variable);
                if (item == null)
                {
                    // A new name is created through Add, which locates the list and the item
                    // again; Add's result becomes this method's result.
                    result = Add(variable, value, variable);
                }
                else
                {
                    item[fieldValue.Id] = value;
                    item.Update();

                    result = true;
                }
            }
            else
            {
                throw new System.Exception("List SysabexGlobalVariables cannot be found. Null was returned when trying to access the list.");
            }

            return result;
        }

        /// <summary>
        /// Retrive the value of the specified global variable.
        /// </summary>
        public static string Get(string variable)
        {
            string result = null;

            var list = GetList();
            if (list != null)
            {
                var fieldTitle = list.Fields.GetFieldByInternalName("Title");
                var fieldVariable = list.Fields.GetFieldByInternalName("Variable");
                var fieldValue = list.Fields.GetFieldByInternalName("Value");

                var item = GetItem(list, variable);
                if (item != null)
                {
                    // A missing item and a Value that is not stored as a string both give null.
                    result = item[fieldValue.Id] as string;
                }
            }
            else
            {
                throw new System.Exception("List SysabexGlobalVariables cannot be found. Null was returned when trying to access the list.");
            }

            return result;
        }

        /// <summary>
        /// Retrive all global variables.
        /// </summary>
        public static NameValueCollection All()
        {
            var collection = new NameValueCollection();

            var list = GetList();
            if (list != null)
            {
                var fieldTitle = list.Fields.GetFieldByInternalName("Title");
                var fieldVariable = list.Fields.GetFieldByInternalName("Variable");
                var fieldValue = list.Fields.GetFieldByInternalName("Value");

                foreach (SPListItem item in list.Items)
                {
                    // NameValueCollection joins repeated names into one comma-separated value, so
                    // duplicate Variable entries appear merged rather than lost.
                    collection.Add(item[fieldVariable.Id] as string, item[fieldValue.Id] as string);
                }
            }
            else
            {
                throw new System.Exception("List SysabexGlobalVariables cannot be found. Null was returned when trying to access the list.");
            }

            return collection;
        }

        /// <summary>
        /// Retrieve the SysabexGlobalVariables list.
        /// </summary>
        private static SPList GetList()
        {
            SPList list = null;
            // GetAdministrationWeb throws instead of returning null when the web cannot be
            // reached, so failures here surface as its exceptions.
            var web = AdministrationWebLocator.GetAdministrationWeb();
            if (web != null)
            {
                try
                {
                    // The path is relative to the administration web. A lookup failure is rethrown
                    // with the list name and the inner message, and the original is kept as the
                    // inner exception.
                    list = web.GetList("/Lists/SysabexGlobalVariables");
                }
                catch (System.Exception exception)
                {
                    throw new System.Exception(string.Format("List SysabexGlobalVariables cannot be found. Inner exception message: {0}", exception.Message), exception);
                }
                // AllowUnsafeUpdates lets later item and list updates through on requests where
                // SharePoint would otherwise refuse them, such as GET requests.
                web.AllowUnsafeUpdates = true;
            }
            return list;
        }

        /// <summary>
        /// Get the item of the SysabexGlobalVariables list identified by the variable name.
        /// </summary>
        private static SPListItem GetItem(SPList list, string variable)
        {
            SPListItem result = null;

            var query = new SPQuery();
            // SecurityElement.Escape replaces XML special characters in the name, so names
            // containing < or & cannot break the CAML markup.
            query.Query = string.Format("<Where><Eq><FieldRef Name='Variable' /><Value Type='Text'>{0}</Value></Eq></Where>", SecurityElement.Escape(variable));

            // select the item form SPListItemCollection just in case there would be more than one item in list filled with data that have the same Identifier - which normally shouldn't happen
            var collection = list.GetItems(query);
            // When several items share a name, only the first one the query returns is used; with
            // no match the result stays null.
            if (collection.Count > 0)
            {
                result = collection[0];
            }

            return result;
        }
    }
}
