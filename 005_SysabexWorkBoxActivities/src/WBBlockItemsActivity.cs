/*
 * Workflow activity that, with elevated privileges, opens the list at ListURL, selects items with
 * a query built from Filter and checks out, undoes the check-out of, or checks in each selected
 * document, as chosen by BlockStatus. ExecuteBody checks the inputs, converts BlockStatus through
 * BlockStatusValue and rejects the value zero by logging the accepted numbers. BlockActionElement
 * then runs the query and changes each file in its own guarded call, collecting the IDs of items
 * that have a file. ExecuteBody saves the list only when some ID was collected, trims the last
 * separator and writes the result to OutItemIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;
using System.ComponentModel;

using System.Web.UI;

using Sysabex.WorkBox.Common;
using Sysabex.WorkBox.Common.WBXPathParser;


namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLoggerAttribute(WBLogSource.SharePoint, WBLogLevel.Debugging, "w3wp.exe")]
    [WBMailLoggerAttribute("workflow.logs@mailhost.example", WBLogSource.SharePoint, WBLogLevel.Detail)]

    [DisplayNameAttribute("Block Items")]
    public sealed class WBBlockItemsActivity : WBActivityBase
    {
        #region DependencyProperties


        /// <summary>
        /// Owner type for the Register calls below; it must stay above them, since static
        /// initializers run in textual order.
        /// </summary>
        private static Type t = typeof(WBBlockItemsActivity);

        [ValidationOption(ValidationOption.Required)]
        public String ListURL
        {
            get { return (String)GetValue(ListURLProperty); }
            set { SetValue(ListURLProperty, value); }
        }
        /// <summary>
        /// Used both to open the SPSite and in SPWeb.GetList, so it must be an absolute URL of the
        /// list.
        /// </summary>
        public static DependencyProperty ListURLProperty = DependencyProperty.Register("ListURL", typeof(String), t);

        [ValidationOption(ValidationOption.Required)]
        public String Filter
        {
            get { return (String)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(String), t);


        [ValidationOption(ValidationOption.Required)]
        public String BlockStatus
        {
            get { return (String)GetValue(BlockStatusProperty); }
            set { SetValue(BlockStatusProperty, value); }
        }
        /// <summary>
        /// Expected to hold the numeric value of a CheckOutOption member as text; BlockStatusValue
        /// explains how it is matched.
        /// </summary>
        public static DependencyProperty BlockStatusProperty = DependencyProperty.Register("BlockStatus", typeof(String), t);


        [ValidationOption(ValidationOption.Required)]
        public String OutItemIds
        {
            get { return (String)GetValue(OutItemIdsProperty); }
            set { SetValue(OutItemIdsProperty, value); }
        }
        /// <summary>
        /// Starts as String.Empty and is written only when the outer TryCatchMailException call
        /// returns true.
        /// </summary>
        public static DependencyProperty OutItemIdsProperty = DependencyProperty.Register("OutItemIds", typeof(String), t, new PropertyMetadata(String.Empty));
        #endregion      

        /// <summary>
        /// Always returns Closed, whatever the result; errors show only in the log and in
        /// OutItemIds.
        /// </summary>
        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            // The SPSite is built inside this delegate so that it opens under the elevated
            // identity.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                WBLogger.TraceInfo(this, "**************************  Starting Activity ************************** ");
                // ListURL must be non-empty, while Filter and BlockStatus only need to be
                // non-null; an empty ListURL reaches the else branch and logs none of its three
                // messages.
                if (!String.IsNullOrEmpty(this.ListURL) && this.Filter != null && this.BlockStatus != null)
                {
                    WBLogger.TraceInfo(this, "Parameters: ListURL=" + this.ListURL + ";Filter=" + this.Filter + ";BlockStatus=" + this.BlockStatus);
                    String idsList = String.Empty;
                    StringBuilder errorMsg = new StringBuilder();
                    // Only when this call returns true is idsList copied to OutItemIds.
                    if (WBLogger.TryCatchMailException(this, delegate()
                    {
                        using (SPSite site = new SPSite(this.ListURL))
                        {
                            // Unsafe updates stay on while files and the list are changed, and are
                            // reset before each object is disposed.
                            site.AllowUnsafeUpdates = true;
                            using (SPWeb web = site.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;
                                SPList list = web.GetList(this.ListURL);
                                String filter = this.Filter;
                                if (!String.IsNullOrEmpty(filter))
                                {
                                    // BlockStatusValue returns CheckOutOption.None when nothing
                                    // matches, and the zero test below decides whether any work
                                    // runs.
                                    CheckOutOption statusT = this.BlockStatusValue;
                                    if ((int)statusT != 0)
                                    {
                                        SPQuery query = new SPQuery();
                                        query.Query = DecodingFunction.ParserXPathToSPQery(String.Empty, filter, false);
                                        if (!String.IsNullOrEmpty(query.Query))
                                        {
                                            WBLogger.TraceInfo(this, "SPQuery='" + query.Query + "'");
                                            // Appends to an empty string, so idsList is simply the
                                            // string BlockActionElement returns.
                                            idsList = idsList + this.BlockActionElement(list, query, statusT);

                                        }
                                        else
                                        {
                                            WBLogger.TraceInfo(this, "Function ParserXPathToSPQery() returned empty string");
                                        }
                                    }
                                    else
                                    {
                                        // Builds the list of accepted values from the enum itself,
                                        // so it follows any change to CheckOutOption. Each
                                        // non-zero member adds "number - name, ".
                                        errorMsg.Append("Wrong status type was given (supported values: ");
                                        foreach (int at in Enum.GetValues(typeof(CheckOutOption)))
                                        {
                                            if (at == 0)
                                                continue;
                                            errorMsg.Append(at);
                                            errorMsg.Append(" - ");
                                            errorMsg.Append(((CheckOutOption)at).ToString());
                                            errorMsg.Append(", ");
                                        }
                                        // Drops the final ", " left by the loop so that ")" closes
                                        // the list cleanly.
                                        errorMsg.Length = errorMsg.Length - 2;
                                        errorMsg.Append(")");
                                        WBLogger.TraceInfo(this, errorMsg.ToString());
                                        
                                    }
                                }
                                else
                                {
                                    WBLogger.TraceInfo(this, "Filter expression was empty");
                                }
                                // The list is saved only when at least one item was reported,
                                // which includes items whose file needed no change.
                                if (idsList.Length > 0)
                                {
                                    list.Update();
                                }
                                web.AllowUnsafeUpdates = false;
                            }
                            site.AllowUnsafeUpdates = false;
                        }
                        if (idsList.Length > 0)
                        {
                            // Cuts Prefix.SEMICOLON.Length + 2 characters from the end, removing
                            // the separator appended after the last ID.
                            idsList = idsList.Substring(0, idsList.Length - (Prefix.SEMICOLON.Length + 2));
                        }
                    }
                    ))
                    {
                        this.OutItemIds = idsList;
                    }
                }
                else
                {
                    if (this.ListURL == null)
                        WBLogger.TraceInfo(this, "List URL is null;");
                    if (this.Filter == null)
                        WBLogger.TraceInfo(this, "Filter is null;");
                    if (this.BlockStatus == null)
                        WBLogger.TraceInfo(this, "Block Status paramenter is null;");
                }
                WBLogger.TraceInfo(this, "**************************  Ending Activity ************************** ");
                WBLogger.TraceInfo(this, "**************************  Parameters: OutItemIds=" + this.OutItemIds + " ************************** ");
                
            }
                );
                
            return ActivityExecutionStatus.Closed;
        }


        /// <summary>
        /// Matches BlockStatus against the numeric text of each CheckOutOption value. For example,
        /// "CheckIn" written as a name, or a number with spaces, matches nothing and the result
        /// stays None. It reads BlockStatus directly, so it relies on ExecuteBody having rejected
        /// null.
        /// </summary>
        private CheckOutOption BlockStatusValue
        {
            get
            {
                CheckOutOption statusT = CheckOutOption.None;
                String typedString = this.BlockStatus.ToString();
                foreach(int at in Enum.GetValues(typeof(CheckOutOption)))
                {
                    if (at.ToString() == typedString)
                    {
                        statusT = (CheckOutOption)at;
                        break;
                    }

                    
                }
                return statusT;
               
               
            }

        }
                              
        /// <summary>
        /// Runs the query and changes the check-out state of each returned file. It returns the IDs
        /// of items that had a file, each followed by Prefix.SinglePattern + Prefix.SEMICOLON +
        /// Prefix.SinglePattern, or an empty string when nothing matched. The outer
        /// TryCatchMailException result is ignored, so IDs gathered before it ends are still
        /// returned.
        /// </summary>
        private String BlockActionElement(SPList list, SPQuery query, CheckOutOption statusT)
        {
            StringBuilder idsList = new StringBuilder();
            // Shared across all items and never cleared, so each logged "doesn't have file"
            // message repeats every earlier one.
            StringBuilder errorMsg = new StringBuilder();
                  

            WBLogger.TryCatchMailException(this, delegate()
            {
                SPListItemCollection items = list.GetItems(query);
                if (items != null && items.Count > 0)
                {

                    foreach (SPListItem item in items)
                    {
                        if (item != null)
                        {
                            int idd = item.ID;
                            bool isFile = true;
                            // Each item is handled in its own TryCatchMailException call. Its ID
                            // is listed only when that call returns true and the item has a file,
                            // so one item's failure does not drop the others.
                            if (WBLogger.TryCatchMailException(this, delegate()
                            {
                                if (item.File != null && item.File.Exists)
                                {

                                    // Each case leaves a file that is already in the target state
                                    // untouched but still reports its ID. For example, CheckIn on
                                    // a file that is not checked out changes nothing, yet the ID
                                    // appears in OutItemIds. Any status outside the three cases
                                    // does nothing and is reported the same way.
                                    switch (statusT)
                                    {
                                        case CheckOutOption.UndoCheckOut:
                                            {
                                                if (item.File.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    // UndoCheckOut discards the changes made while the
                                                    // file was checked out and releases the lock.
                                                    item.File.UndoCheckOut();
                                                    item.File.Update();
                                                }
                                                break;
                                            }
                                        case CheckOutOption.CheckOut:
                                            {
                                                // CheckOut runs only on a file that is not checked
                                                // out by anyone; a file that is already checked out
                                                // is left with its current holder.
                                                if (item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    item.File.CheckOut();
                                                    item.File.Update();
                                                }

                                                break;
                                            }
                                        case CheckOutOption.CheckIn:
                                            {
                                                if (item.File.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    // Checks the file in with this fixed comment, ending
                                                    // its check-out.
                                                    item.File.CheckIn("checked in  by system");
                                                    item.File.Update();
                                                }
                                                break;
                                            }

                                    }


                                }
                                else
                                {
                                    errorMsg.Append("Element with ID=");
                                    errorMsg.Append(idd);
                                    errorMsg.Append(" doesn't have file -> chech out status cannot be changed;");
                                    WBLogger.TraceInfo(this, errorMsg.ToString());
                                    // Setting isFile to false keeps the ID out of the result even
                                    // though the delegate itself finishes normally.
                                    isFile = false;
                                }
                            }
                            ))
                            {
                                if (isFile)
                                {
                                    idsList.Append(idd);
                                    idsList.Append(Prefix.SinglePattern + Prefix.SEMICOLON + Prefix.SinglePattern);
                                }
                            }
                        }

                    }


                }
                else
                {
                    WBLogger.TraceInfo(this, "No items found on list.");
                }
            }
             );

            return idsList.ToString();

        }
       
    }
}
