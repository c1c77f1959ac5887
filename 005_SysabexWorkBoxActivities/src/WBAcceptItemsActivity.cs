/*
 * Workflow activity that, with elevated privileges, opens the list at ListURL, selects items with
 * a query built from Filter and sets the content-approval status of each selected document to the
 * value named by AcceptStatus. ExecuteBody checks the inputs and whether the list has moderation
 * turned on. AcceptElements then runs the query, resolves the status once through StatusTypeValue,
 * calls AcceptElement for each item and saves every item that passes. The IDs of saved items come
 * back joined with separators, and ExecuteBody trims the last separator before writing them to
 * OutItemIds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

using Sysabex.WorkBox.Common;
using Sysabex.WorkBox.Common.WBXPathParser;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLoggerAttribute(WBLogSource.SharePoint,WBLogLevel.Debugging,"w3wp.exe")]
    [WBMailLoggerAttribute("workflow.logs@mailhost.example", WBLogSource.SharePoint, WBLogLevel.Detail)]
    [DisplayNameAttribute("Accept Items")]   
    public sealed class WBAcceptItemsActivity : WBActivityBase
    {
        #region DependencyProperties

        /// <summary>
        /// Owner type for every Register call below; static initializers run in textual order, so
        /// this must stay above the registrations or they would receive null.
        /// </summary>
        private static Type t = typeof(WBAcceptItemsActivity);

        [ValidationOption(ValidationOption.Required)]
        public String ListURL
        {
            get { return (String)GetValue(ListURLProperty); }
            set { SetValue(ListURLProperty, value); }
        }
        /// <summary>
        /// ListURL is passed both to the SPSite constructor and to SPWeb.GetList, so it must be an
        /// absolute URL that locates the list itself.
        /// </summary>
        public static DependencyProperty ListURLProperty = DependencyProperty.Register("ListURL", typeof(String), t);

        [ValidationOption(ValidationOption.Required)]
        public String Filter
        {
            get { return (String)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        /// <summary>
        /// A null Filter stops ExecuteBody early, but an empty one gets through and makes
        /// AcceptElements return no IDs.
        /// </summary>
        public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(String), t);
        

        [ValidationOption(ValidationOption.Required)]
        public String AcceptStatus
        {
            get { return (String)GetValue(AcceptStatusProperty); }
            set { SetValue(AcceptStatusProperty, value); }
        }
        /// <summary>
        /// Expected to hold the numeric value of an AcceptItemOption member as text;
        /// StatusTypeValue explains how it is matched.
        /// </summary>
        public static DependencyProperty AcceptStatusProperty = DependencyProperty.Register("AcceptStatus", typeof(String), t);

        [ValidationOption(ValidationOption.Required)]
        public String OutItemIds
        {
            get { return (String)GetValue(OutItemIdsProperty); }
            set { SetValue(OutItemIdsProperty, value); }
        }
        /// <summary>
        /// Defaults to String.Empty; the activity writes it only after a run whose outer
        /// TryCatchMailException call returns true.
        /// </summary>
        public static DependencyProperty OutItemIdsProperty = DependencyProperty.Register("OutItemIds", typeof(String), t, new PropertyMetadata(String.Empty));
        #endregion
              

        /// <summary>
        /// Always returns Closed, whether items were changed, skipped or failed; outcomes show only
        /// in the log and in OutItemIds.
        /// </summary>
        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            
            // SPSite is created inside the elevated delegate so that it opens under the elevated
            // identity, not the caller's.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                WBLogger.TraceInfo(this, "**************************  Starting Activity ************************** ");
                // ListURL must be non-empty, while Filter and AcceptStatus only need to be
                // non-null. An empty but non-null ListURL lands in the else branch without any of
                // its three messages.
                if (!String.IsNullOrEmpty(this.ListURL) && this.Filter != null && this.AcceptStatus != null)
                {
                    WBLogger.TraceInfo(this, "Parameters: ListURL=" + this.ListURL + ";Filter=" + this.Filter + ";AcceptStatus=" + this.AcceptStatus);
                    StringBuilder errorMsg = new StringBuilder();
                    String idsList = String.Empty;  
                    // OutItemIds is assigned only when this call returns true, so a run that does
                    // not return true leaves the earlier value in place.
                    if (WBLogger.TryCatchMailException(this, delegate()
                    {
                        using (SPSite site = new SPSite(this.ListURL))
                        {
                            // Unsafe updates are switched on for the site and web while items and
                            // the list are saved, then switched off again in reverse order before
                            // each object is disposed.
                            site.AllowUnsafeUpdates = true;
                            using (SPWeb web = site.OpenWeb())
                            {                                
                                web.AllowUnsafeUpdates = true;
                                SPList list = web.GetList(this.ListURL);
                                // Approval status can only be set when the list has content
                                // approval (moderation) turned on; otherwise the activity only
                                // logs the reason and OutItemIds stays empty.
                                if (list.EnableModeration)
                                {
                                    idsList = AcceptElements(list);
                                }
                                else
                                {
                                    errorMsg.Append(list.Title + " has turn off acceptance management (moderations are disabled)");
                                    WBLogger.TraceInfo(this, errorMsg.ToString());
                                }
                                // Runs in both branches, including when moderation is off and
                                // nothing was changed.
                                list.Update();
                                web.AllowUnsafeUpdates = false;
                            }
                            site.AllowUnsafeUpdates = false;
                        }
                        if (idsList.Length > 0)
                        {
                            // Cuts Prefix.SEMICOLON.Length + 2 characters from the end, removing
                            // the separator that AcceptElements appends after the last ID.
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
                    if (this.AcceptStatus == null)
                        WBLogger.TraceInfo(this, "Accept Status paramenter is null;");
                }
                WBLogger.TraceInfo(this, "**************************  Ending Activity ************************** ");
                WBLogger.TraceInfo(this, "************************** Parameters: OutItemIds=" + this.OutItemIds + " ************************** ");
                
            }
                );
            return ActivityExecutionStatus.Closed;
        }

        
        /// <summary>
        /// Compares the numeric text of each AcceptItemOption value with AcceptStatus. For example,
        /// "Denied" or " 1" never equal a number's ToString(), so no value matches and the result
        /// stays Approved. Because this reads AcceptStatus directly, it relies on ExecuteBody
        /// having rejected null.
        /// </summary>
        private AcceptItemOption StatusTypeValue
        {
            get
            {
                AcceptItemOption statusT = AcceptItemOption.Approved;
                String typedString = this.AcceptStatus.ToString();
                foreach(int at in Enum.GetValues(typeof(AcceptItemOption)))
                {
                    if (at.ToString() == typedString)
                    {
                        statusT = (AcceptItemOption)at;
                        break;
                    }

                }
                return statusT;
               
               
            }

        }


        /// <summary>
        /// Returns true only when the item has an existing file that is not checked out and the
        /// delegate's TryCatchMailException call returns true. The status is only set here; the
        /// caller must still call item.Update() to save it.
        /// </summary>
        private bool AcceptElement(SPListItem item, AcceptItemOption statusT)
        {
            bool done = true;
            StringBuilder errorMsg = new StringBuilder();
            
            if (!WBLogger.TryCatchMailException(this, delegate()
            {
                // Items with no file, such as plain list items or folders, are reported and
                // counted as not done.
                if (item.File != null && item.File.Exists)
                {
                    // A checked-out file has its approval left unchanged and is reported, so its
                    // ID never reaches OutItemIds.
                    if (item.File.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                    {
                        
                        // There is no default case: any value other than these three leaves the
                        // status as it is, yet done stays true and the item is still saved and
                        // listed.
                        switch (statusT)
                        {
                            case AcceptItemOption.Approved:
                                item.ModerationInformation.Status = SPModerationStatusType.Approved;
                                break;

                            case AcceptItemOption.Denied:
                                item.ModerationInformation.Status = SPModerationStatusType.Denied;
                                break;
                            case AcceptItemOption.Pending:
                                item.ModerationInformation.Status = SPModerationStatusType.Pending;
                                break;
                            


                        }
                    }
                    else
                    {
                        errorMsg.Append("Item with ID='" + item.ID + "' on " + item.ParentList.Title + " is checked out -> its acceptance status cannot be change");
                        WBLogger.TraceInfo(this, errorMsg.ToString());
                        done = false;
                    }

                }
                else
                {
                    errorMsg.Append("Item with ID='" + item.ID.ToString() + "' on " + item.ParentList.Title + " doesn't have file");
                    WBLogger.TraceInfo(this, errorMsg.ToString());
                    done = false;
                }
            }
            ))
            {
                // A false result from TryCatchMailException overrides any earlier true, so the
                // caller skips both the Update and the ID.
                done = false;
                
            }
            return done;

        }


        /// <summary>
        /// Returns the IDs of updated items, each followed by Prefix.SinglePattern +
        /// Prefix.SEMICOLON + Prefix.SinglePattern. It returns an empty string when Filter is
        /// empty, the built query is empty or nothing matches.
        /// </summary>
        private string AcceptElements(SPList list)                                  
        {
            StringBuilder idsList = new StringBuilder();
            String filter = this.Filter;
            if (!String.IsNullOrEmpty(filter))
            {
                // Resolved once before the loop, so every item receives the same status.
                AcceptItemOption statusT = this.StatusTypeValue;
                SPQuery query = new SPQuery();
                // The query text comes from DecodingFunction.ParserXPathToSPQery applied to
                // Filter; an empty result is logged and no query is run.
                query.Query = DecodingFunction.ParserXPathToSPQery(String.Empty, filter, false);
                if (!String.IsNullOrEmpty(query.Query))
                {

                    WBLogger.TraceInfo(this, "SPQuery='" + query.Query + "'");
                    // The return value is ignored, so any IDs appended before the delegate ends
                    // are still returned and published.
                    WBLogger.TryCatchMailException(this, delegate()
                    {
                        SPListItemCollection items = list.GetItems(query);

                        if (items != null && items.Count > 0)
                        {
                            int idd;
                            foreach (SPListItem item in items)
                            {
                                if (item != null)
                                {
                                    idd = item.ID;
                                    if (this.AcceptElement(item, statusT))
                                    {
                                        // The item is saved only after AcceptElement succeeds, and
                                        // its ID is appended only after that save, so a failing
                                        // Update leaves its ID out.
                                        item.Update();
                                        idsList.Append(idd);
                                        idsList.Append(Prefix.SinglePattern + Prefix.SEMICOLON + Prefix.SinglePattern);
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
                }
                else
                {
                    WBLogger.TraceInfo(this, "Function ParserXPathToSPQery() returned empty string");
                }
            }
           

            return idsList.ToString();

        }

    
        
    }
}
