/*
 * Exports list item data into a PnP provisioning template when the template is extracted. The
 * configuration string names the lists by title. For each named list that is already in the
 * template, every item is loaded with a recursive query and becomes a DataRow. Only writable,
 * visible fields of selected types are copied. GetItemFieldValues turns each field value into the
 * string format that provisioning uses for its type. Token supply and provisioning are empty:
 * GetTokens returns no tokens and Provision does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core;
using OfficeDevPnP.Core.Diagnostics;
using OfficeDevPnP.Core.Framework.Provisioning.Extensibility;
using OfficeDevPnP.Core.Framework.Provisioning.Model;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers.TokenDefinitions;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public class ListItemsExtensibilityProvider : IProvisioningExtensibilityHandler, IProvisioningExtensibilityTokenProvider
    {
        #region *** IProvisioningExtensibilityTokenProvider ***

        public IEnumerable<TokenDefinition> GetTokens(ClientContext ctx, ProvisioningTemplate template, string configurationData)
        {
            var tokens = new List<TokenDefinition>();
            return tokens;
        }

        #endregion

        #region *** IProvisioningExtensibilityHandler ***

        public void Provision(ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateApplyingInformation applyingInformation, TokenParser tokenParser, PnPMonitoredScope scope, string configurationData)
        {
        }

        /// <summary>
        /// Returns the same template instance, with rows appended to the DataRows of matching
        /// lists; rows that are already there are not removed.
        /// </summary>
        public ProvisioningTemplate Extract(ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateCreationInformation creationInformation, PnPMonitoredScope scope, string configurationData)
        {
            scope.LogDebug("Retrieving list items");

            List<string> listsToRetrieve = new List<string>();
            if (!string.IsNullOrWhiteSpace(configurationData))
            {
                // Titles may be separated by commas or semicolons, and empty entries are dropped.
                // For example "Tasks; Contacts" gives "Tasks" and " Contacts", and the second is
                // trimmed later.
                listsToRetrieve = configurationData.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            if (!listsToRetrieve.Any())
            {
                return template;
            }            

            foreach(string listTitleValue in listsToRetrieve)
            {
                string listTitle = listTitleValue.Trim();

                // The list is resolved on the web before the template check, but it is only used
                // if the template already has a list with this title.
                List list = ctx.Web.GetListByTitle(listTitle);
                // Titles are compared without regard to case; lists named in the configuration but
                // absent from the template are skipped.
                ListInstance templateList = template.Lists.FirstOrDefault(x => x.Title.Equals(listTitle, StringComparison.OrdinalIgnoreCase));
                if (templateList != null)
                {
                    CamlQuery query = new CamlQuery();
                    // A view with recursive scope and no filter requests every item of the list,
                    // including items inside folders.
                    query.ViewXml = "<View Scope=\"Recursive\"/>";
                    ListItemCollection items = list.GetItems(query);
                    ctx.Load(items);

                    var fields = list.Fields;
                    ctx.Load(fields);
                    // A single round trip loads both the items and the field definitions.
                    ctx.ExecuteQuery();

                    if (items.Count > 0)
                    {
                        ProvisioningFieldCollection fieldCollection = new ProvisioningFieldCollection();
                        foreach (Microsoft.SharePoint.Client.Field field in fields)
                        {                            
                            // Read-only, hidden, computed, recurrence, workflow status and
                            // attachment fields are left out, so their values never appear in the
                            // data rows.
                            if (field.ReadOnlyField ||
                                field.Hidden ||
                                field.FieldTypeKind == FieldType.Computed || 
                                field.FieldTypeKind == FieldType.Recurrence ||
                                field.FieldTypeKind == FieldType.WorkflowStatus ||
                                field.FieldTypeKind == FieldType.Attachments)
                            {
                                continue;
                            }

                            // The cast maps by numeric value, so ProvisioningFieldType must keep
                            // the numbering of FieldType. The collection also drops a second field
                            // whose internal name differs only in case.
                            fieldCollection.Add(field.InternalName, (ProvisioningFieldType)((int)field.FieldTypeKind));
                        }

                        foreach (ListItem item in items)
                        {
                            DataRow dataFields = new DataRow(GetItemFieldValues(item, fieldCollection, fields));
                            templateList.DataRows.Add(dataFields);
                        }
                    }                    
                }
            }

            return template;
        }

        /// <summary>
        /// Fields missing from the item or holding null get no entry. A continue inside the switch
        /// leaves the switch and moves on to the next field, again without adding an entry.
        /// </summary>
        private Dictionary<string,string> GetItemFieldValues(ListItem item, ProvisioningFieldCollection fieldCollection, Microsoft.SharePoint.Client.FieldCollection fields)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            Dictionary<string, object> itemFieldValues = item.FieldValues;

            foreach (ProvisioningField field in fieldCollection.Fields)
            {
                if (itemFieldValues.ContainsKey(field.Name))
                {
                    object fieldValue = itemFieldValues[field.Name];
                    if (fieldValue != null)
                    {
                        switch (field.FieldType)
                        {
                            case ProvisioningFieldType.Lookup:
                                {
                                    // The typed field definition is needed to know whether the
                                    // lookup holds several values.
                                    FieldLookup lookupField = fields.GetFieldByInternalName<FieldLookup>(field.Name);
                                    if (lookupField == null) { continue; }

                                    if (lookupField.AllowMultipleValues)
                                    {
                                        var fieldValues = fieldValue as FieldLookupValue[];
                                        var builder = new StringBuilder();
                                        for (int i = 0; i < fieldValues.Length; i++)
                                        {
                                            if (i > 0) builder.Append(";#");
                                            // Each value is written as id;#text and joined with
                                            // ;#. For example, ids 3 and 5 with texts Sales and HR
                                            // give "3;#Sales;#5;#HR".
                                            builder.Append(String.Format("{0};#{1}", fieldValues[i].LookupId, fieldValues[i].LookupValue));
                                        }
                                        values.Add(field.Name, builder.ToString());
                                    }
                                    else
                                    {
                                        var lookupValue = fieldValue as FieldLookupValue;
                                        // A single lookup value, such as id 3 with text Sales, is
                                        // written as "3;#Sales".
                                        values.Add(field.Name, String.Format("{0};#{1}", lookupValue.LookupId, lookupValue.LookupValue));
                                    }
                                }
                                break;

                            case ProvisioningFieldType.User:
                                {
                                    FieldUser userField = fields.GetFieldByInternalName<FieldUser>(field.Name);
                                    if (userField == null) { continue; }

                                    if (userField.AllowMultipleValues)
                                    {
                                        var fieldValues = fieldValue as FieldUserValue[];
                                        var builder = new StringBuilder();
                                        for (int i = 0; i < fieldValues.Length; i++)
                                        {
                                            if (i > 0) builder.Append(";#");
                                            // Users use the same id;#text format as lookups.
                                            builder.Append(String.Format("{0};#{1}", fieldValues[i].LookupId, fieldValues[i].LookupValue));
                                        }
                                        values.Add(field.Name, builder.ToString());
                                    }
                                    else
                                    {
                                        var fieldValues = fieldValue as FieldUserValue;
                                        values.Add(field.Name, String.Format("{0};#{1}", fieldValues.LookupId, fieldValues.LookupValue));
                                    }

                                }
                                break;

                            case ProvisioningFieldType.URL:
                                var urlValue = fieldValue as FieldUrlValue;
                                // Written as the URL, a comma, then the description.
                                values.Add(field.Name, String.Format("{0},{1}", urlValue.Url, urlValue.Description));
                                break;

                            case ProvisioningFieldType.Guid:
                                Guid guidValue = Guid.Parse(fieldValue.ToString());
                                // The "B" format puts braces around the hyphenated GUID.
                                values.Add(field.Name, guidValue.ToString("B"));
                                break;

                            case ProvisioningFieldType.DateTime:
                                DateTime dateTimeValue = Convert.ToDateTime(fieldValue);
                                // The value is formatted as returned, with milliseconds and a
                                // literal Z added; no time zone conversion is done here.
                                values.Add(field.Name, dateTimeValue.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                                break;

                            case ProvisioningFieldType.Choice:
                                values.Add(field.Name, fieldValue.ToString());
                                break;

                            case ProvisioningFieldType.MultiChoice:
                                {
                                    var fieldValues = fieldValue as string[];
                                    // An empty or missing selection adds no entry.
                                    if (fieldValues == null || fieldValues.Length == 0)
                                    {
                                        continue;
                                    }

                                    var builder = new StringBuilder();
                                    foreach (var value in fieldValues)
                                    {
                                        // Choices are joined with commas, so "Red" and "Blue" give
                                        // "Red,Blue".
                                        if (builder.Length > 0) builder.Append(",");
                                        builder.Append(value);
                                    }

                                    values.Add(field.Name, builder.ToString());
                                }
                                break;

                            case ProvisioningFieldType.Threading:
                            case ProvisioningFieldType.Counter:
                            case ProvisioningFieldType.Computed:
                            default:                                
                                // Counters, threading, computed and any other types use the
                                // value's plain ToString.
                                values.Add(field.Name, fieldValue.ToString());
                                break;
                        }
                    }
                }
            }

            return values;
        }

        #endregion
    }
}
