/*
 * Grants roles on the items of one list that match a filter, and records which item ids were
 * matched. Under elevated privileges, ExecuteBody opens the site and web for ListUrl and converts
 * Filter into a list query. It first collects every matching id, then calls the inherited
 * GrantRolesForLogins on each item. The web and the site are closed in separate guarded blocks at
 * the end. SelectedItemIds receives the matched ids joined by the inherited Splitter, so later
 * workflow steps can bind to them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sysabex.WorkBox.Common;
using WBXPathParser = Sysabex.WorkBox.Common.WBXPathParser;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.ComponentModel;

namespace Sysabex.WorkBox.Activities
{
  /// <summary>
  /// Activity used to set element permissions.
  /// </summary>
  [DisplayName("Set List Item Permissions")]
  [WBSharePointLogger(WBLogSource.WorkflowEngine, WBLogLevel.Debug, "w3wp.exe"), WBMailLogger("workflow.dev@mail.example", WBLogSource.WorkflowEngine, WBLogLevel.Fatal)]
  public sealed class WBSetListItemPermissionsActivity : WBSetElementPermissionsActivityBase
  {
    /// <summary>
    /// Owner type shared by the three DependencyProperty registrations below.
    /// </summary>
    private static Type t = typeof(WBSetListItemPermissionsActivity);
    public static DependencyProperty ListUrlProperty = DependencyProperty.Register("ListUrl", typeof(String), t);
    public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(String), t);
    public static DependencyProperty SelectedItemIdsProperty = DependencyProperty.Register("SelectedItemIds", typeof(String), t);

    /// <summary>
    /// Default constructor.
    /// </summary>
    public WBSetListItemPermissionsActivity()
      : base()
    {
    }

    #region Public Properties

    /// <summary>
    /// Selected element id's in configured list.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public String SelectedItemIds
    {
      get
      {
        return (String)GetValue(SelectedItemIdsProperty);
      }
      set
      {
        SetValue(SelectedItemIdsProperty, value);
      }
    }

    /// <summary>
    /// Url of the list where items which need to have their permisions set are located.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public String ListUrl
    {
      get
      {
        return (String)GetValue(ListUrlProperty);
      }
      set
      {
        SetValue(ListUrlProperty, value);
      }
    }

    /// <summary>
    /// Set element filter used to select which elements permisions should be fixed.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public String Filter
    {
      get
      {
        return (String)GetValue(FilterProperty);
      }
      set
      {
        SetValue(FilterProperty, value);
      }
    }

    #endregion Public Properties

    #region Protected Methods

    /// <summary>
    /// Executes activity - grants roles on list items selected by the filter
    /// and stores their ids.
    /// </summary>
    /// <param name="context">Current activity execution context.</param>
    /// <returns>Result of activity execution.</returns>
    protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
    {
      // Everything runs in the elevated delegate, including the SPSite and SPWeb it opens, so the
      // list read and the role grants use the elevated identity rather than the workflow user's.
      SPSecurity.RunWithElevatedPrivileges(delegate()
      {
        // These are declared outside the guarded delegate so the cleanup blocks below can close
        // them even when opening or querying throws.
        SPSite site = null;
        SPWeb web = null;
        StringBuilder selectedItemIds = new StringBuilder();

        // Exceptions inside this block are handled by TryCatchMailException, and its bool result
        // drives the failure trace below. A return inside the delegate leaves only the delegate,
        // so the id store and cleanup still run.
        bool success = WBLogger.TryCatchMailException(
          this,
          delegate()
          {
            WBLogger.TraceInfo(this, "Started setting list item permissions.");
            WBLogger.TraceInfo(this, "List url: {0}.", ListUrl);

            WBLogger.TraceInfo(this, "Opening site.");
            // ListUrl must be an absolute list URL, because it is used both to open the site
            // collection and, through GetList, to locate the list.
            site = new SPSite(ListUrl);

            WBLogger.TraceInfo(this, "Opening web.");
            web = site.OpenWeb();

            SPList list = web.GetList(ListUrl);

            WBLogger.TraceInfo(this, "Filter for elements is \"{0}\".", Filter);
            // A blank or whitespace-only filter selects nothing: no roles are granted and
            // SelectedItemIds is left as it was.
            if (!String.IsNullOrEmpty(Filter.Trim()))
            {
              SPQuery query = new SPQuery();
              // The filter is parsed into query markup. An empty result is treated as an
              // unparsable filter and handled in the else branch below.
              query.Query = WBXPathParser.DecodingFunction.ParserXPathToSPQery("", this.Filter.Trim(), false);
              if (!String.IsNullOrEmpty(query.Query))
              {
                
                SPListItemCollection listItems = list.GetItems(query);

                WBLogger.TraceInfo(this, "Found {0} items on list \"{1}\".", listItems.Count, list.Title);

                if (listItems != null && listItems.Count > 0)
                {
                  // Ids are gathered before any permissions change, so the id string reflects
                  // every matched item even if some grants later fail.
                  List<int> listItemIds = new List<int>();
                  int count = 0;
                  foreach (SPListItem item in listItems)
                  {
                    listItemIds.Add(item.ID);
                    selectedItemIds.Append(item.ID);
                    // No separator follows the last id: matched ids 3, 7 and 9 give "3", Splitter,
                    // "7", Splitter, "9".
                    if (count < listItems.Count - 1) selectedItemIds.Append(Splitter);
                    count++;
                  }

                  foreach (int listItemId in listItemIds)
                  {
                    // Each item is re-read by its id instead of using the instance from the query
                    // result.
                    SPListItem item = list.GetItemById(listItemId);

                    WBLogger.TraceInfo(this, "Processing item id={0}.", listItemId);

                    // Each item has its own guard, so a failure on one item is traced and the loop
                    // moves on to the next.
                    bool itemSuccess = WBLogger.TryCatchMailException(this, delegate()
                    {
                      GrantRolesForLogins(item);
                    });

                    if (!itemSuccess)
                      WBLogger.TraceInfo(this, "Failed processing item id={0}.", listItemId);
                  }
                }
              }
              else
              {
                WBLogger.TraceInfo(this, "Incorrect filter \"{0}\".", Filter);
                return;
              }
            }
            else
            {
              WBLogger.TraceInfo(this, "List element filter not set.");
            }
          }
        );

        // This is written only when at least one id was collected; a run with no matches keeps the
        // property's earlier value.
        if (selectedItemIds.Length > 0)
          this.SelectedItemIds = selectedItemIds.ToString();

        if (!success)
        {
          WBLogger.TryCatchMailException(
            this,
            delegate()
            {
              WBLogger.TraceInfo(this, "Failed setting list item permissions.");
            }
          );
        }

        // The web is closed in its own guard before the site, so a failure here does not stop the
        // site from being closed.
        WBLogger.TryCatchMailException(
          this,
          delegate()
          {
            if (web != null)
            {
              web.Close();
              web = null;
              WBLogger.TraceInfo(this, "Web closed.");
            }
          }
        );

        WBLogger.TryCatchMailException(
          this,
          delegate()
          {
            if (site != null)
            {
              site.Close();
              site.Dispose();
              site = null;
              WBLogger.TraceInfo(this, "Site closed.");
              WBLogger.TraceInfo(this, "Finished setting list item permissions.");
            }
          }
        );
      }
      );

      // The activity always reports Closed, whether the grants succeeded or not; failures show up
      // only in the logs.
      return ActivityExecutionStatus.Closed;
    }

    #endregion Protected Methods
  }
}
