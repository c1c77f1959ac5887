/*
 * Workflow activity that recycles the items of a SharePoint list that match a filter expression
 * and reports the ids it removed. ExecuteBody runs under elevated privileges, opens the list from
 * ListURL, converts Filter into a CAML query through WBXPathParser, and recycles each returned
 * item. Depending on the list type it recycles the item's file, its folder, or the item itself.
 * The ids of recycled items are joined into one separator-delimited string. That string is written
 * to OutItemIds only when the whole outer block reports success. Work is wrapped by
 * WBLogger.TryCatchMailException at three levels: per item, around the item batch, and around the
 * whole operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;

using Sysabex.WorkBox.Common;
using WBXPathParser = Sysabex.WorkBox.Common.WBXPathParser;
using System.ComponentModel;
using Microsoft.SharePoint;


namespace Sysabex.WorkBox.Activities
{
    [DisplayName("Delete Items")]
    [WBMailLogger(
        "developer.one@vendor.example",
        WBLogSource.Runtime,
        WBLogLevel.Error)]
    [WBSharePointLogger(
        WBLogSource.Runtime,
        WBLogLevel.Debug,
        "w3wp.exe")]
    public sealed class WBDeleteItemsActivity : WBActivityBase
    {
        private static Type t = typeof(WBDeleteItemsActivity);

        public static DependencyProperty ListURLProperty = DependencyProperty.Register("ListURL", typeof(string), typeof(WBDeleteItemsActivity));
        public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(WBDeleteItemsActivity));
        /// <summary>
        /// OutItemIds defaults to the empty string, which is what it reads as until a successful
        /// run writes it.
        /// </summary>
        public static DependencyProperty OutItemIdsProperty = DependencyProperty.Register("OutItemIds", typeof(string), typeof(WBDeleteItemsActivity), new PropertyMetadata(string.Empty));

        private  static Random r = new Random();

        /// <summary>
        /// Returns Closed in the same call; all the work, including the start and end trace lines,
        /// runs inside the elevated delegate.
        /// </summary>
        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            // Running elevated means the SPSite created below from ListURL opens with the elevated
            // identity rather than the current user's.
            SPSecurity.RunWithElevatedPrivileges(delegate
             {
                
                WBLogger.TraceInfo(this, "************************** Starting Activity ************************** ");

            // ListURL must be non-empty and Filter non-null to proceed. An empty but non-null
            // ListURL also takes the else branch, which only logs null values, so that case
            // produces no message.
            if (!string.IsNullOrEmpty(ListURL) && Filter!= null)
                {
                    WBLogger.TraceInfo(this, "Parameters: ListURL=" + ListURL + ";" + "Filter=" + Filter.ToString());
                    string errorMsg = string.Empty;
                    // errorMsg and idsList are captured by the nested delegates. idsList
                    // accumulates across all processed items and is read after the outer
                    // TryCatchMailException returns.
                    string idsList = string.Empty;
                    bool isDone = WBLogger.TryCatchMailException(this,
                        delegate
                        {
                            // The site is opened from the list URL, and OpenWeb with no argument
                            // returns the web addressed by that URL, so GetList can then resolve
                            // the list from the same URL.
                            using (SPSite site = new SPSite(ListURL))
                            {
                                site.AllowUnsafeUpdates = true;

                                using (SPWeb web = site.OpenWeb())
                                {
                                    web.AllowUnsafeUpdates = true;

                                    SPList list = web.GetList(ListURL);

                                   
                                    string filter = Filter;

                                    // Filter can still be empty here because only null was
                                    // rejected above; an empty filter is logged and nothing is
                                    // deleted.
                                    if (!string.IsNullOrEmpty(filter))
                                    {
                                        CodeToRun updateItems = null;

                                        SPQuery query = new SPQuery();
                                        // An empty CAML result skips deletion entirely. This means
                                        // an unusable filter never becomes an empty SPQuery, which
                                        // would return every item in the list.
                                        query.Query = WBXPathParser.DecodingFunction.ParserXPathToSPQery("", filter, false);

                                        if (!string.IsNullOrEmpty(query.Query))
                                        {
                                           
                                            WBLogger.TraceInfo(this, "SPQuery='" + query.Query + "'");

                                            if (updateItems == null)
                                                updateItems = delegate
                                                {

                                                    // Items are fetched once. The loop then walks the
                                                    // indexes from Count-1 down to 0, so ids are
                                                    // appended in the reverse of the query's order.
                                                    SPListItemCollection itemCol = list.GetItems(query);

                                                    if (itemCol != null && itemCol.Count > 0)
                                                        for (int i = itemCol.Count - 1; i >= 0; i--)
                                                        {
                                                            SPListItem item = itemCol[i];
                                                            if (item != null)
                                                            {
                                                                // The id is read before the item is recycled, and
                                                                // this copy is what gets reported afterwards.
                                                                int  _id = item.ID;
                                                                // done turns false only for a library entry that has
                                                                // neither an existing file nor an existing folder.
                                                                // item_done reflects the wrapper's result for this
                                                                // one item. An id is reported only when both are
                                                                // true.
                                                                bool done = true;
                                                                bool item_done = WBLogger.TryCatchMailException(this,
                                                                                    delegate
                                                                                    {
                                                                                        // In a document library, the entry is recycled
                                                                                        // through its file or, failing that, its folder,
                                                                                        // followed by an update of the root folder. In any
                                                                                        // other list type, the item itself is recycled and
                                                                                        // the list is updated.
                                                                                        if (list.BaseType == SPBaseType.DocumentLibrary)
                                                                                        {
                                                                                            if (item.File != null && item.File.Exists)
                                                                                            {
                                                                                                item.File.Recycle();
                                                                                                list.RootFolder.Update();
                                                                                            
                                                                                            }

                                                                                            else if (item.Folder != null && item.Folder.Exists)
                                                                                                {
                                                                                                    item.Folder.Recycle();
                                                                                                    list.RootFolder.Update();
                                                                                                }
                                                                                            else
                                                                                                {
                                                                                                    errorMsg = new StringBuilder()
                                                                                                                .Append("Item with ID='")
                                                                                                                .Append(item.ID).Append("' on ")
                                                                                                                .Append(list.Title).Append(" doesn't have file/folder")
                                                                                                                .ToString();
                                                                                                    WBLogger.TraceInfo(this, errorMsg);
                                                                                                    done = false;
                                                                                                }

                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            item.Recycle();
                                                                                            list.Update();
                                                                                        }
                                                                                    }
                                                                                );
                                                                if (item_done)
                                                                {
                                                                    // Each id is followed by SinglePattern, SEMICOLON
                                                                    // and SinglePattern, so every entry, the last
                                                                    // included, ends with that separator until it is
                                                                    // trimmed after the site is closed.
                                                                    if (done)
                                                                        idsList += _id + WBXPathParser.Prefix.SinglePattern + WBXPathParser.Prefix.SEMICOLON + WBXPathParser.Prefix.SinglePattern;
                                                                }
                                                            }
                                                        }
                                                    else
                                                        WBLogger.TraceInfo(this,
                                                                "No items found on list.");
                                                };

                                            // The batch delegate goes through the same
                                            // TryCatchMailException wrapper as each item, so
                                            // errors outside the per-item calls, such as those
                                            // from GetItems, pass through it as well.
                                            if (WBLogger.TryCatchMailException(this,
                                                updateItems))
                                            {
                                                WBLogger.TraceInfo(this, "Unexpected errors occured.");

                                            }
                                        }
                                        else
                                            WBLogger.TraceInfo(this, "Function ParserXPathToSPQery() returned empty string.");

                                    }
                                    else
                                        WBLogger.TraceInfo(this, "Filter expression was empty");

                                    // On the normal path the update flags are reset before the
                                    // using blocks dispose the web and site.
                                    web.AllowUnsafeUpdates = false;
                                }

                                site.AllowUnsafeUpdates = false;
                            }

                            // Drops the trailing separator by cutting SEMICOLON's length plus 2,
                            // counting each SinglePattern as one character. For example, ids 7
                            // then 3 give "7" sep "3" sep, which becomes "7" sep "3".
                            if (idsList.Length > 0)
                                idsList = idsList.Substring(0, idsList.Length - (WBXPathParser.Prefix.SEMICOLON.Length + 2));
                        });

                    // OutItemIds is written only when the outer wrapper returns true; otherwise it
                    // keeps its previous value, which starts as the empty string from its
                    // metadata.
                    if (isDone == true)
                    {
                        OutItemIds = idsList;
                    }
                }

                else
                {
                    if (ListURL == null)
                        WBLogger.TraceInfo(this, "List URL is null;");
                    if (Filter == null)
                        WBLogger.TraceInfo(this, "Filter is null;");
                }

                WBLogger.TraceInfo(this, "**************************  Ending Activity ************************** ");
                // Logs OutItemIds whether or not this run updated it.
                WBLogger.TraceInfo(this, "************************** Parameters: OutItemIds=" + OutItemIds + " ************************** ");
             });

            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// Used both to open the site and to locate the list, so it must be a full URL of the list
        /// that SPSite can open.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public string ListURL
        {
            get
            {
                return (string)base.GetValue(ListURLProperty);
            }
            set
            {
                base.SetValue(ListURLProperty, value);
            }
        }

        /// <summary>
        /// Output: the separator-joined ids of recycled items, in reverse query order, or empty
        /// when nothing was recorded.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public string OutItemIds
        {
            get
            {
                return (string)base.GetValue(OutItemIdsProperty);
            }
            set
            {
                base.SetValue(OutItemIdsProperty, value);
            }
        }

        /// <summary>
        /// Text that WBXPathParser turns into CAML. A null value stops the activity before any site
        /// is opened; an empty value opens the list but deletes nothing.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public string Filter
        {
            get
            {
                return (string)base.GetValue(FilterProperty);
            }
            set
            {
                base.SetValue(FilterProperty, value);
            }
        }
    }
}
