/*
 * Workflow activity that finds SharePoint list items matching a filter expression, sets one field
 * on each of them to a given value, and returns the IDs it changed. ExecuteBody runs elevated,
 * opens the site and web from ListURL, turns Filter into a CAML query through WBXPathParser, and
 * walks the matching items. When the field is FileLeafRef on a document library, the file or
 * folder is moved to a new name instead. Content type fields are written only when the list
 * manages content types, and other fields only when they are not read-only. The ID of each item
 * that gets saved is appended to a separator-joined string, which ends up in OutItemIds.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;
using WBXPathParser = Sysabex.WorkBox.Common.WBXPathParser;
using System.Diagnostics;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.Activity, WBLogLevel.Medium, "w3wp.exe")]
    [WBMailLoggerAttribute("activity.owner1@mail.example", WBLogSource.Activity)]
    [DisplayName("Edit Items")]
    public sealed class WBEditItemsActivity : WBActivityBase
    {
        public WBEditItemsActivity()
        {
        }

        /// <summary>
        /// Each input is a dependency property so the workflow designer and runtime can bind it.
        /// ListURL is used twice: as the URL that opens the SPSite and as the list address passed
        /// to GetList.
        /// </summary>
        public static DependencyProperty ListURLProperty = DependencyProperty.Register("ListURL", typeof(string), typeof(WBEditItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string ListURL
        {
            get
            {
                return ((string)(base.GetValue(ListURLProperty)));
            }
            set
            {
                base.SetValue(ListURLProperty, value);
            }
        }

        /// <summary>
        /// A null Filter stops the activity before anything is opened. An empty Filter gets past
        /// the first check and is only logged as empty further on.
        /// </summary>
        public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(WBEditItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string Filter
        {
            get
            {
                return ((string)(base.GetValue(FilterProperty)));
            }
            set
            {
                base.SetValue(FilterProperty, value);
            }
        }

        /// <summary>
        /// OutItemIds defaults to an empty string. It is only assigned when the outer guarded call
        /// returns true; otherwise it keeps whatever value it already had.
        /// </summary>
        public static DependencyProperty OutItemIdsProperty = DependencyProperty.Register("OutItemIds", typeof(string), typeof(WBEditItemsActivity), new PropertyMetadata(string.Empty));
        [ValidationOption(ValidationOption.Required)]
        public string OutItemIds
        {
            get
            {
                return ((string)(base.GetValue(OutItemIdsProperty)));
            }
            set
            {
                base.SetValue(OutItemIdsProperty, value);
            }
        }

        /// <summary>
        /// FieldName is an internal field name, resolved with GetFieldByInternalName. The value
        /// "FileLeafRef" on a document library switches from a field write to a rename.
        /// </summary>
        public static DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(WBEditItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string FieldName
        {
            get
            {
                return ((string)(base.GetValue(FieldNameProperty)));
            }
            set
            {
                base.SetValue(FieldNameProperty, value);
            }
        }

        /// <summary>
        /// FieldValue is written as a string for ordinary fields. For renames it is the new name
        /// without its extension.
        /// </summary>
        public static DependencyProperty FieldValueProperty = DependencyProperty.Register("FieldValue", typeof(string), typeof(WBEditItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string FieldValue
        {
            get
            {
                return ((string)(base.GetValue(FieldValueProperty)));
            }
            set
            {
                base.SetValue(FieldValueProperty, value);
            }
        }

        static Random random = new Random();

        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            // Objects opened inside RunWithElevatedPrivileges run under the application pool
            // account instead of the workflow user.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                WBLogger.TraceInfo(this, "**************************  Starting Activity ************************** ");

                if (!string.IsNullOrEmpty(ListURL))
                {
                    // All four inputs must be usable before anything is edited. When one is not,
                    // nothing is opened, and only the null checks near the end report the inputs
                    // that were null.
                    if (Filter != null && !string.IsNullOrEmpty(FieldName) && FieldValue != null)
                    {
                        WBLogger.TraceInfo(this, "Parameters: ListURL="
                            + ListURL +
                            ";Filter=" +
                            Filter.ToString() +
                            ";FieldName=" +
                            FieldName.ToString() +
                            ";FieldValue=" +
                            FieldValue.ToString());
                        string errorMsg = string.Empty;
                        string idsList = string.Empty;

                        if (WBLogger.TryCatchMailException(this, delegate()
                        {
                            using (SPSite site = new SPSite(this.ListURL))
                            {
                                // AllowUnsafeUpdates is switched on for the site and the web so
                                // the item, file and list updates go through without form digest
                                // validation. It is switched back off before each object is
                                // disposed.
                                site.AllowUnsafeUpdates = true;
                                using (SPWeb web = site.OpenWeb())
                                {
                                    web.AllowUnsafeUpdates = true;
                                    SPList list = web.GetList(ListURL);
                                    string interpretedFilter = this.Filter;
                                    
                                    if (!string.IsNullOrEmpty(interpretedFilter))
                                    {
                                        SPQuery query = new SPQuery();
                                        // The third argument of ParserXPathToSPQery is false. An
                                        // empty result means no query is run, and only a log line
                                        // is written.
                                        query.Query = WBXPathParser.DecodingFunction.ParserXPathToSPQery(string.Empty, interpretedFilter, false);
                                        if (!string.IsNullOrEmpty(query.Query))
                                        {
                                            WBLogger.TraceInfo(this, "SPQuery='" + query.Query + "'");
                                            // The item loop runs in its own guarded call.
                                            // list.Update() runs only when that call returns true.
                                            if (WBLogger.TryCatchMailException(this, delegate()
                                            {
                                                SPListItemCollection collection = list.GetItems(query);
                                                if (collection != null && collection.Count > 0)
                                                {
                                                    foreach (SPListItem item in collection)
                                                    {
                                                        if (item != null)
                                                        {
                                                            // For FileLeafRef on a document library, the file or
                                                            // folder is moved to a new URL in the same parent
                                                            // folder rather than having the field written.
                                                            if (list.BaseType == SPBaseType.DocumentLibrary && this.FieldName == "FileLeafRef")
                                                            {
                                                                if (item.File != null && item.File.Exists)
                                                                {
                                                                    string fileUrl = item.File.Url;
                                                                    int extPosition = fileUrl.LastIndexOf('.');
                                                                    int slashPosition = fileUrl.LastIndexOf('/');

                                                                    // If the URL has no dot, the entry is not renamed,
                                                                    // yet it still falls through to item.Update() and is
                                                                    // listed in the IDs.
                                                                    if (extPosition > -1)
                                                                    {
                                                                        // The new URL keeps the parent path and the old
                                                                        // extension. For example, "Docs/Sub/report.docx"
                                                                        // with FieldValue "final" becomes
                                                                        // "Docs/Sub/final.docx". Passing false to MoveTo
                                                                        // means an existing file at the target is not
                                                                        // overwritten.
                                                                        string newFileUrl = fileUrl.Substring(0, slashPosition + 1) + this.FieldValue + fileUrl.Substring(extPosition);
                                                                        item.File.MoveTo(newFileUrl, false);  //change name for file
                                                                        item.File.Update();
                                                                    }
                                                                }
                                                                else if (item.Folder != null && item.Folder.Exists)
                                                                {
                                                                    string folderUrl = item.Folder.Url;
                                                                    int slashPosition = folderUrl.LastIndexOf('/');

                                                                    if (slashPosition > -1)
                                                                    {
                                                                        // The last path segment is replaced whole. For
                                                                        // example, "Docs/Old" with FieldValue "New" becomes
                                                                        // "Docs/New".
                                                                        string newFolderUrl = folderUrl.Substring(0, slashPosition + 1) + this.FieldValue;
                                                                        item.Folder.MoveTo(newFolderUrl);  //change name for fold
                                                                        item.Folder.Update();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // An item with neither an existing file nor an
                                                                    // existing folder is skipped with continue. It is
                                                                    // therefore neither updated nor added to the IDs.
                                                                    errorMsg = "Item with ID='" + item.ID + "' on " + list.Title + " doesn't have file/folder";
                                                                    WBLogger.TraceInfo(this, errorMsg);
                                                                    continue;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Content type fields are written only when the list
                                                                // both allows and enables content types. Otherwise
                                                                // the item is skipped without being recorded.
                                                                if (this.FieldName == "ContentTypeId" || this.FieldName == "ContentType")
                                                                {
                                                                    if (list.AllowContentTypes && list.ContentTypesEnabled)
                                                                    {
                                                                        // The item indexer receives the field's display
                                                                        // title, looked up from its internal name.
                                                                        item[list.Fields.GetFieldByInternalName(this.FieldName).Title] = this.FieldValue;
                                                                    }
                                                                    else
                                                                    {
                                                                        errorMsg = list.Title + " doesn't allow to manage content types.";
                                                                        WBLogger.TraceInfo(this, errorMsg);
                                                                        continue;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // An internal name that is not on the list makes
                                                                    // GetFieldByInternalName throw, which ends the
                                                                    // guarded item loop. Read-only fields are skipped
                                                                    // with a log line.
                                                                    if (!list.Fields.GetFieldByInternalName(this.FieldName).ReadOnlyField)
                                                                    {
                                                                        item[list.Fields.GetFieldByInternalName(this.FieldName).Title] = this.FieldValue;
                                                                    }
                                                                    else
                                                                    {
                                                                        errorMsg = list.Fields.GetFieldByInternalName(this.FieldName).Title + " is ReadOnly field!You cannot edit this field.";
                                                                        WBLogger.TraceInfo(this, errorMsg);
                                                                        continue;
                                                                    }
                                                                }
                                                            }
                                                            // Only items that reach this point are saved and
                                                            // recorded. Each ID is followed by the separator
                                                            // SinglePattern + SEMICOLON + SinglePattern.
                                                            item.Update();
                                                            idsList = idsList + item.ID.ToString() + WBXPathParser.Prefix.SinglePattern + WBXPathParser.Prefix.SEMICOLON + WBXPathParser.Prefix.SinglePattern;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    WBLogger.TraceInfo(this, "No items found on list.");
                                                }
                                            }))
                                            {
                                                list.Update();
                                            }
                                        }
                                        else
                                        {
                                            WBLogger.TraceInfo(this, "Function ParserXPathToSPQery() returned empty string");
                                        }
                                    }
                                    else
                                    {
                                        WBLogger.TraceInfo(this, "Filter expression was empty");
                                    }
                                    web.AllowUnsafeUpdates = false;
                                }
                                site.AllowUnsafeUpdates = false;
                            }
                            // This cuts the separator off the end of the string. The length
                            // removed is SEMICOLON.Length plus two, counting one character for
                            // each SinglePattern. For example, IDs 4 and 9 turn "4<sep>9<sep>"
                            // into "4<sep>9".
                            if (idsList.Length > 0)
                                idsList = idsList.Substring(0, idsList.Length - (WBXPathParser.Prefix.SEMICOLON.Length + 2));
                        }))
                        {
                            OutItemIds = idsList;
                        }
                    }
                }
                // These checks run whether or not any edit happened, and they only log. Empty
                // strings pass them without a message.
                if (ListURL == null) { WBLogger.TraceInfo(this, "List URL is null;"); }
                if (Filter == null) { WBLogger.TraceInfo(this, "Filter is null;"); }
                if (FieldName == null) { WBLogger.TraceInfo(this, "Field paramenter is null;"); }
                if (FieldValue == null) { WBLogger.TraceInfo(this, "Field value is null;"); }
                WBLogger.TraceInfo(this, "**************************  Ending Activity ************************** ");
                // If no assignment happened, the logged OutItemIds is still the earlier value.
                WBLogger.TraceInfo(this, "************************** Parameters: OutItemIds=" + OutItemIds + " ************************** ");
            });

            // Closed is returned whenever the delegate returns, including when no item was edited.
            return ActivityExecutionStatus.Closed;
        }
    }
}
