/*
 * Walks every web application, site collection and web in the SharePoint farm, finds workflow
 * history lists and copies their entries into a SQL database through the AddHistoryEvent stored
 * procedure. CountElementsToMigration is a first pass that totals history list items and webs for
 * progress reporting. Migrate is the copying pass: it opens one connection under elevated
 * privileges and builds one reusable command. It then descends from web application to site, web,
 * history list, GUID-named folder, 500-row page and finally item. All state is static, so
 * counters, step objects, scratch SharePoint references and the SQL command are shared, and the
 * two passes must not run at the same time; Pause holds the copying pass between pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using System.Data.SqlClient;
using Sysabex.Workbox.Migrator.Code.Steps;
using System.Data;

namespace Sysabex.Workbox.Migrator.Code
{
    /// <summary>
    /// Brain of the migration. It traverses through Share point structure and performs migration
    /// </summary>
    internal static class MigrationManager
    {
        #region Properties

        //Members used for updating the progress and statistics of MIgrator
        public static bool MigrationStarted = false;
        public static bool MigrationFinished = false;
        public static bool CountingFinished = false;
        /// <summary>
        /// Running total of expected history rows across all GUID folders; it grows by each
        /// folder's computed itemsToCopy, not by the number of rows actually inserted.
        /// </summary>
        public static int MigratedElements = 0;
        /// <summary>
        /// Incremented once per web before that web is processed, including webs that are skipped,
        /// and passed as the current position to UpdateWebProgress.
        /// </summary>
        public static int MigratedWebs = 0;
        /// <summary>
        /// Set only at the end of Migrate, as the time between MigrationStart and completion of the
        /// copying pass.
        /// </summary>
        public static TimeSpan MigrationTime = new TimeSpan();

        //members used for managing durations of web and list migrations
        public static int ItemsToMigrateCounter = 0;
        /// <summary>
        /// ItemsToMigrateCounter and WebsCounter are totals built by the counting pass; WebsCounter
        /// is the denominator in UpdateWebProgress, so the counting pass must run first for web
        /// progress to read as a position out of a real total.
        /// </summary>
        public static int WebsCounter = 0;
        /// <summary>
        /// MigrationStart feeds MigrationTime, while ListStartTime and WebStartTime only feed
        /// duration lines in the log.
        /// </summary>
        private static DateTime MigrationStart = DateTime.MinValue;
        private static DateTime ListStartTime = DateTime.MinValue;
        private static DateTime WebStartTime = DateTime.MinValue;

        //members related to pause functionality for whole migration process
        private static bool Paused = false;

        //member used to store the instances of migration steps in order to call the methods to update migration and sql counter progress
        private static MigrationStep MigrationStep = null; 
        /// <summary>
        /// CounterStep is stored by CountElementsToMigration and MigrationStep by Migrate;
        /// progress, pause and finish calls go through whichever instance was stored, so each must
        /// be set before its helper runs.
        /// </summary>
        private static CountElementsStep CounterStep = null;
   
        #region SP helper variables

        /// <summary>
        /// Scratch SharePoint references shared by the counting pass and the per-web migration;
        /// _migrateWeb clears webLists, historyLists and listItems on entry so a web never works on
        /// the previous web's lists.
        /// </summary>
        private static SPListCollection webLists = null;
        private static List<SPList> historyLists = null;
        private static SPFolderCollection subFolders = null;
        private static SPFolderCollection guidFolders;
        private static SPListItemCollection listItems = null;
        /// <summary>
        /// Replaced with a new SPQuery for each GUID folder, so a paging position from one folder
        /// never carries into the next.
        /// </summary>
        private static SPQuery query = new SPQuery();
        private static StringBuilder queryBuilder = new StringBuilder();
        
        #endregion

        #region SQL helper variables

        /// <summary>
        /// Assigned in Migrate's using statement so CreateCommands and the per-row insert can reach
        /// the open connection; it is disposed when that using block ends.
        /// </summary>
        private static SqlConnection connection = null;
        /// <summary>
        /// One stored-procedure command reused for every history row: its parameters are declared
        /// once and only their values change per call.
        /// </summary>
        private static SqlCommand addHistoryItemCommand = null;

        /// <summary>
        /// Per-row values read by AddHistoryEventFromListToDatabase, which resets them to sentinels
        /// (Guid.Empty, -1, empty string, DateTime.MinValue) before reading each row, so a field
        /// missing on one row does not inherit the previous row's value.
        /// </summary>
        private static Guid workflowInstanceId;
        private static Guid associationId;
        private static Guid templateId;
        private static Guid appId;
        private static Guid siteId;
        private static Guid webId;
        private static Guid listId;
        private static int itemId;
        private static int userId;
        private static string userLogin;
        private static DateTime occured;
        private static int eventType;
        private static string eventName;
        private static string eventTitle;
        private static string eventContent;
        private static string wbVersion;
        private static int id;
        private static string description;
        private static string type;
        private static string name;
        private static string content;
        /// <summary>
        /// itemsToCopy is the expected row count for the current GUID folder; itemsCopied is the
        /// number of pages read times 500, capped at itemsToCopy.
        /// </summary>
        private static int itemsToCopy;
        private static int itemsCopied;
        private static SPFieldUserValue userValue;
        private static SPWorkflowHistoryEventType spEventType;

        /// <summary>
        /// Field ids filled by GetSelfTimerListFieldsGuids; Guid.Empty marks a field that was not
        /// found.
        /// </summary>
        private static Guid stiWBListId;
        private static Guid stiWBWorkflowId;
        private static Guid stiWBStateInstanceId;
        private static Guid stiWBItemId;
        private static Guid stiWBStartTime;
        private static Guid stiActionName;
        
        #endregion

        #endregion
        #region Public voids

        /// <summary>
        /// Only raises the flag; the copying pass notices it at its next CheckIfPaused call, which
        /// happens before and after each 500-row page, so a page already being copied finishes
        /// first.
        /// </summary>
        public static void Pause()
        {
            Paused = true;
        }

        /// <summary>
        /// Runs the whole copying pass and reports completion through
        /// MigrationStep.MigrationFinished in the finally block, even when an exception escapes;
        /// MigrationTime and the logger close run after that block.
        /// </summary>
        public static void Migrate(MigrationStep parentStep)
        {
            MigrationStart = DateTime.Now;
            MigrationStep = parentStep;

            try
            {
                AddLog(LogType.Information, "Beginning migration.");

                AddLog(LogType.Information, "Creating SQL connection.");
                // The connection is created and opened inside the elevated delegate, so it is made
                // under the elevated identity rather than the caller's.
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    // Assigns the static field so the helper methods can use the open connection;
                    // the using block disposes it when the pass ends.
                    using (connection = new SqlConnection(Code.Database.DatabaseConnectionString))
                    {

                        //Generate all required SQL commands
                        AddLog(LogType.Information, "Opening connection.");
                        connection.Open();
                        AddLog(LogType.Information, "Connection is open.");

                        // If building the command fails no data is copied, but the remaining log
                        // lines and the connection close still run.
                        if (CreateCommands())
                        {
                            // 2.3 version migration method.
                           MigrateListsToDatabase();
                        }

                        AddLog(LogType.Information, "Whole migration finished.");

                        //finish the database operations by closing connection.
                        AddLog(LogType.Information, "Closing connection.");
                        connection.Close();
                        AddLog(LogType.Information, "Connection closed.");
                    }
                });
            }
            catch (Exception exc)
            {
                // Exceptions from connection setup or from the walk end here; progress reporting
                // still finishes in the finally block below.
                AddLog(LogType.Exception, "Exception occured when performing maing migration method.", exc);
            }
            finally
            {
                MigrationStep.MigrationFinished();
            }

            //Calculate migration time
            MigrationTime = DateTime.Now - MigrationStart;
            // Closing the logger is the last step, after the timing is computed.
            Logger.Close();
        }

        /// <summary>
        /// Blocks the calling thread while paused, waking every 5 seconds; the pause lasts until
        /// MigrationStep.WaitHandler is signalled within one of those waits, which clears the flag.
        /// When not paused it returns at once.
        /// </summary>
        private static void CheckIfPaused()
        {
            if (Paused)
            {
                while (Paused)
                {
                    if (MigrationStep.WaitHandler.WaitOne(5000))
                    {
                        Paused = false;
                    }
                }
            }
        }

        /// <summary>
        /// Created all required SQL command
        /// </summary>
        /// <returns></returns>
        private static bool CreateCommands()
        {
            // Declares the sixteen parameters of AddHistoryEvent by name and SQL type;
            // AddHistoryEventFromListToDatabase later looks them up by these same names, so
            // renaming one means changing both places. Any failure returns false so Migrate skips
            // the copy.
            try
            {
                AddLog(LogType.Information, "Creating SQL migration commands.");
                
                //first command for adding single record to WBHistoryItem
                // 2.3 command creation
                addHistoryItemCommand = connection.CreateCommand();
                addHistoryItemCommand.CommandType = CommandType.StoredProcedure;
                addHistoryItemCommand.CommandText = "AddHistoryEvent";
                addHistoryItemCommand.Parameters.Add("WorkflowInstanceId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("AssociationId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("TemplateId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("AppId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("SiteId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("WebId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("ListId", SqlDbType.UniqueIdentifier);
                addHistoryItemCommand.Parameters.Add("ItemId", SqlDbType.Int);
                // NVarChar parameters are declared without a size, so SqlClient takes the size
                // from each assigned value.
                addHistoryItemCommand.Parameters.Add("UserLogin", SqlDbType.NVarChar);
                addHistoryItemCommand.Parameters.Add("UserId", SqlDbType.Int);
                // DateTime2 covers dates from year 1 onward, so the DateTime.MinValue sentinel for
                // rows with no Occurred value can be sent without overflowing.
                addHistoryItemCommand.Parameters.Add("Occured", SqlDbType.DateTime2);
                addHistoryItemCommand.Parameters.Add("EventType", SqlDbType.Int);
                addHistoryItemCommand.Parameters.Add("EventName", SqlDbType.NVarChar);
                addHistoryItemCommand.Parameters.Add("EventTitle", SqlDbType.NVarChar);
                addHistoryItemCommand.Parameters.Add("EventContent", SqlDbType.NVarChar);
                addHistoryItemCommand.Parameters.Add("WBVersion", SqlDbType.NVarChar);

                AddLog(LogType.Information, "SQL migration commands created successfully.");
            }
            catch (Exception exc)
            {
                AddLog(LogType.Exception, "Exception occured when creating SQL commands.", exc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// First pass: walks the same farm hierarchy as the copying pass, adding the ItemCount of
        /// each workflow history list to ItemsToMigrateCounter and counting each web in
        /// WebsCounter. CounterStep gets an unfinished update after each list and a finished one
        /// after the whole walk. The counters are not reset here, so a second call adds on top of
        /// the first.
        /// </summary>
        public static void CountElementsToMigration(CountElementsStep parentStep)
        {
            CounterStep = parentStep;
            AddLog(LogType.Information, "Now migrator will count how many elements will be migrated.");

            // Iterate all webservices     
            try
            {
                AddLog(LogType.Information, "Getting Web Applications.");
                SPWebApplicationCollection webs = SPWebService.ContentService.WebApplications;
                AddLog(LogType.Information, "Web Applications obtained. Iterating through them.");
                foreach (SPWebApplication webApp in webs)
                {
                    // Placeholder used in the log if reading the name fails; a failure on one web
                    // application skips only that one.
                    string webAppName = "<Unknown>";
                    SPSiteCollection sites = null;

                    try
                    {
                        webAppName = webApp.Name;
                        AddLog(LogType.Information, string.Format("WebApplication: {0}", webAppName));
                        AddLog(LogType.Information, "Getting site collections.");
                        sites = webApp.Sites;
                    }
                    catch (Exception exc)
                    {
                        AddLog(LogType.Exception, string.Format("Exception occured when getting site collections from {0}", webAppName), exc);
                        continue;
                    }
                    AddLog(LogType.Information, "Site collections obtained. Iterating through them.");
                    foreach (SPSite site in sites)
                    {
                        SPWebCollection webCollection = null;
                        string siteName = "<Uknown>";

                        // A site whose URL or AllWebs cannot be read is logged and skipped, and
                        // the loop moves to the next site.
                        try
                        {
                            siteName = site.Url;
                            AddLog(LogType.Information, string.Format("Site Collection: {0}", siteName));
                            AddLog(LogType.Information, "Getting webs.");
                            webCollection = site.AllWebs;
                        }
                        catch (Exception exc)
                        {
                            AddLog(LogType.Exception, string.Format("Exception occured when getting web from {0}", webAppName), exc);
                            continue;
                        }
                        AddLog(LogType.Information, "Webs obtained. Iterating through them.");
                        foreach (SPWeb web in webCollection)
                        {
                            // 2.3 version migration initialization.
                            webLists = web.Lists;
                            // Every enumerated web is counted, including webs with no lists,
                            // matching MigratedWebs, which the copying pass also increments for
                            // every web.
                            WebsCounter++;
                            if (web != null && webLists.Count > 0)
                            {
                                AddLog(LogType.Information, "Getting WorkBox workflows history lists.'");
                                try
                                {
                                   // History lists are picked by base template, not by title, so
                                   // renamed history lists are included; if reading the lists
                                   // throws, the rest of this web is skipped.
                                   historyLists = webLists.Cast<SPList>().Where(list => list.BaseTemplate == SPListTemplateType.WorkflowHistory).ToList();
                                }
                                catch(Exception)
                                {
                                    continue;
                                }
                                foreach (SPList historyList in historyLists)
                                {
                                        // ItemCount covers folder rows as well as history entries,
                                        // so the total estimates the rows the copying pass will
                                        // see rather than the entries it will insert.
                                        ItemsToMigrateCounter += historyList.ItemCount;
                                        UpdateCounterProgress(ItemsToMigrateCounter, false);
                                        AddLog(LogType.Information, "Counter updated.");
                                }

                            }
                            else
                            {
                                AddLog(LogType.Information, string.Format("No lists present on web {0}", web.Url));
                                continue;
                            }

                            AddLog(LogType.Information, "Disposing web.");

                            web.Dispose();
                        }

                        AddLog(LogType.Information, "Disposing site collection.");
                        site.Dispose();
                    }
                }

                // Final update with the finished flag, sent only when the walk completes without
                // an escaping exception; if no history lists exist the count is 0.
                UpdateCounterProgress(ItemsToMigrateCounter, true);
            }
            catch (Exception exc)
            {
                AddLog(LogType.Information, "Exception occured when performing counting on web applications", exc);
            }
        }

        #endregion

        #region Helper migration methods

        /// <summary>
        /// Method performing data migration in version 2.3.
        /// </summary>
        private static void MigrateListsToDatabase()
        {
            // Iterate all webservices     
            try
            {
                AddLog(LogType.Information, "Getting Web Applications.");
                SPWebApplicationCollection webs = SPWebService.ContentService.WebApplications;

                // Web applications whose name contains DP are inserted at index 0 so they are
                // migrated before the rest; among themselves they end up reversed. For example A,
                // DP1, B, DP2 becomes DP2, DP1, A, B.
                List<SPWebApplication> webApps = new List<SPWebApplication>();

                foreach (SPWebApplication webApp in webs)
                {
                    if (webApp.Name.Contains("DP"))
                    {
                        webApps.Insert(0, webApp);
                    }
                    else
                    {
                        webApps.Add(webApp);
                    }
                }

                AddLog(LogType.Information, "Web Applications obtained. Iterating through them.");
                foreach (SPWebApplication webApp in webApps)
                {

                    string webAppName = "<Unknown>";
                    SPSiteCollection sites = null;

                    try
                    {
                        webAppName = webApp.Name;
                        AddLog(LogType.Information, string.Format("WebApplication: {0}", webAppName));
                        AddLog(LogType.Information, "Getting site collections.");
                        sites = webApp.Sites;
                    }
                    catch (Exception exc)
                    {
                        AddLog(LogType.Exception, string.Format("Exception occured when getting site collections from {0}", webAppName), exc);
                        continue;
                    }
                    AddLog(LogType.Information, "Site collections obtained. Iterating through them.");

                    foreach (SPSite site in sites)
                    {
                        SPWebCollection webCollection = null;
                        string siteName = "<Uknown>";

                        try
                        {
                            siteName = site.Url;
                            AddLog(LogType.Information, string.Format("Site Collection: {0}", siteName));
                            AddLog(LogType.Information, "Getting webs.");
                            webCollection = site.AllWebs;
                        }
                        catch (Exception exc)
                        {
                            AddLog(LogType.Exception, string.Format("Exception occured when getting web from {0}", webAppName), exc);
                            continue;
                        }
                        AddLog(LogType.Information, "Webs obtained. Iterating through them.");

                        foreach (SPWeb web in webCollection)
                        {
                            // The web timer and position are set before UpdateWebProgress so
                            // progress shows this web as MigratedWebs of WebsCounter, for example
                            // 3 of 40.
                            WebStartTime = DateTime.Now;
                            MigratedWebs++;
                            UpdateWebProgress(web);

                            // Webs titled exactly Mailing are not migrated but are still counted,
                            // timed and disposed.
                            if (web.Title != "Mailing") {

                                _migrateWeb(web);
                            }
                            else
                            {
                                AddLog(LogType.Information, string.Format("Witryna Mailinig pominieta."));
                            }

                            AddLog(LogType.Information, string.Format("Web migration time: {0}.", DateTime.Now - WebStartTime).ToString());
                            AddLog(LogType.Information, "Disposing web.");
                            // Each web from AllWebs is disposed after use and each site after its
                            // webs, since these SharePoint objects hold unmanaged resources.
                            web.Dispose();
                        }

                        AddLog(LogType.Information, "Disposing site collection.");
                        site.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                AddLog(LogType.Information, "Exception occured when performing migration of web applications", exc);
            }
        }

        /// <summary>
        /// Methdod performing data migration on web instance level in version 2.3.
        /// </summary>
        /// <param name="web"></param>
        private static void _migrateWeb(SPWeb web)
        {
            // Copies every workflow history list of one web. The shared scratch fields are cleared
            // first so a failure below cannot leave the previous web's lists in place.
            historyLists = null;
            listItems = null;
            webLists = null;
            try
            {
                if (web != null)
                {
                    webLists = web.Lists;
                }


                if (webLists != null && webLists.Count > 0)
                {
                    AddLog(LogType.Information, "Getting WorkBox workflows history lists.'");
                    try
                    {
                        // A failure here is swallowed and leaves historyLists null, which the
                        // check below reports as no history list.
                        historyLists = webLists.Cast<SPList>().Where(list => list.BaseTemplate == SPListTemplateType.WorkflowHistory).ToList();
                    }
                    catch
                    {

                    }
                }
                else
                {
                    AddLog(LogType.Information, string.Format("No lists present on web {0}", web.Url));
                    return;
                }

                if (historyLists != null && historyLists.Count > 0)
                {

                    AddLog(LogType.Information, string.Format("Migrating history list items for web: {0}", web.Url));

                    foreach (SPList historyList in historyLists)
                    {


                        ListStartTime = DateTime.Now;


                        // the `if` below does not add history elements to migration queue if there are no subfolders in Rootfolder.

                        if ((historyList.RootFolder == null) || (historyList.RootFolder.SubFolders == null) || (historyList.RootFolder.SubFolders.Count == 0))
                        {
                            AddLog(LogType.Information, string.Format("List {0} will not be processed because it does not have root folder or subfolders inside root folder.", historyList.DefaultViewUrl));
                            continue;
                        }
                        else
                        {
                            AddLog(LogType.Information, string.Format("Continue processing {0} list.", historyList.DefaultViewUrl));
                        }

                        // Only the top-level folders of the history list are examined; rows stored
                        // directly in the root folder are not read by this method.
                        guidFolders = historyList.RootFolder.SubFolders;

                        AddLog(LogType.Information, string.Format("Iterating list folders", historyList.DefaultViewUrl));

                        foreach (SPFolder guidFolder in guidFolders)
                        {
                            try
                            {
                                // Top-level folders whose names do not parse as a GUID are
                                // skipped; each folder runs in its own try so one failing folder
                                // does not stop the others.
                                if (!IsGuid(guidFolder.Name))
                                {
                                    AddLog(LogType.Information, string.Format("Folder {0} is not in valid guid format - skipping.", guidFolder.Name));
                                    continue;
                                }

                                AddLog(LogType.Information, string.Format("Folder {0} is in valid guid format - processing. ", guidFolder.Name));

                                //Now process the folder containing the history workflow items in guid representation.
                                // Query the folder items in batches.
                                query = new SPQuery();
                                // Scope RecursiveAll returns rows and folders at any depth under
                                // this folder, 500 rows per page.
                                query.Folder = guidFolder;
                                query.ViewFields = "";
                                query.RowLimit = 500;
                                query.ViewAttributes = "Scope=\"RecursiveAll\"";
                                // The throttle override on the query and EnableThrottling off on
                                // the list are both set before the first page; the list setting is
                                // restored only after all its folders are done.
                                query.QueryThrottleMode = SPQueryThrottleOption.Override;
                                historyList.EnableThrottling = false;
                                // Persists EnableThrottling on the list; this write repeats for
                                // every GUID folder of the same list.
                                historyList.Update();

                                subFolders = guidFolder.SubFolders;

                                // The expected count is each subfolder's ItemCount plus one for
                                // the subfolder itself. For example, two subfolders with 300 and
                                // 450 items give 300 + 1 + 450 + 1 = 752, which makes two 500-row
                                // pages. Items placed directly in the guid folder are added on top
                                // of this, taken from its own ItemCount less its subfolders.
                                itemsToCopy = guidFolder.ItemCount - subFolders.Count;

                                foreach (SPFolder subFolder in subFolders)
                                {
                                    itemsToCopy += subFolder.ItemCount;
                                    AddLog(LogType.Information, string.Format("Counting items in folder. Item count: {0}. ", subFolder.ItemCount));
                                    itemsToCopy++; //Add a folder itself - because in subFolder.ItemCount there is no count of folder itself, just its subitems.
                                }

                                AddLog(LogType.Information, string.Format("All items to migrate (with subfolders): {0}. Subfolders count: {1}.", itemsToCopy, subFolders.Count));
                                // Reset per folder: progress is reported per folder, so a list
                                // with several GUID folders shows progress restarting for each
                                // one.
                                itemsCopied = 0;


                                // When hitting for the first time to the list, for Progress Bar window update purposes
                                UpdateListProgress(historyList, itemsCopied, itemsToCopy);

                                // The loop ends on the computed count, or once the last page has
                                // been read. Each page adds 500 whether or not rows were returned,
                                // so 752 expected items means at most two queries.
                                while (itemsCopied < itemsToCopy)
                                {
                                    // Pause is honoured before fetching each page.
                                    CheckIfPaused();

                                    AddLog(LogType.Information, "Getting another 500 items.");

                                    //Obtain the 500 history items
                                    listItems = historyList.GetItems(query);

                                    AddLog(LogType.Information, "Items obtained. Performing copying history entries.");
                                    AddLog(LogType.Information, string.Format("Items already copied: {0}.", itemsCopied));
                                    AddLog(LogType.Information, string.Format("Items to copy: {0}.", itemsToCopy));

                                    if (itemsCopied < itemsToCopy)
                                    {
                                        AddLog(LogType.Information, "Now migrator will iterate through items received in query and will migrate each of them.");

                                        //Iterate throught these items...
                                        foreach (SPListItem item in listItems)
                                        {
                                            // Recursive scope also returns folder rows; only rows
                                            // without a Folder are history entries and get copied,
                                            // although folders still count toward itemsToCopy.
                                            if (item != null && item.Folder == null) //without folder view.
                                            {
                                                // Each row is inserted at once; a row that fails is
                                                // logged inside the called method and the loop goes
                                                // on.
                                                AddHistoryEventFromListToDatabase(item);
                                            }
                                        }

                                        AddLog(LogType.Information, "Part of items migrated. Increasing counter.");

                                        //Increase counter
                                        itemsCopied += 500;

                                    }


                                    CheckIfPaused();
                                    AddLog(LogType.Information, "Entries copied. Updating list progress.");

                                    //Update the Progress bar after each batch of 500 items copied.
                                    // prevent the progress bar to go above 100 percent.
                                    if (itemsCopied > itemsToCopy)
                                    {
                                        // With 752 expected, the second page lifts itemsCopied to
                                        // 1000, which is capped back to 752 so progress shows 752
                                        // of 752.
                                        itemsCopied = itemsToCopy;
                                    }
                                    UpdateListProgress(historyList, itemsCopied, itemsToCopy);

                                    // Carries the paging position into the next query. When the
                                    // last page is reached it becomes null and the loop stops, as a
                                    // further GetItems call would start again from the first page.
                                    query.ListItemCollectionPosition = listItems.ListItemCollectionPosition;
                                    if (query.ListItemCollectionPosition == null)
                                    {
                                        break;
                                    }
                                }

                                // Adds the computed expected count, not the number of rows
                                // inserted, so folder rows and rows that failed to insert are
                                // included.
                                MigratedElements += itemsToCopy;

                            }
                            catch (Exception exc)
                            {
                                AddLog(LogType.Exception, "Exception occured when performing migration on history list guid folder.", exc);
                            }
                        }

                        // Restored once per list after all its GUID folders, including when a
                        // folder failed; an exception thrown at list level outside the folder try
                        // ends the whole web through the outer catch.
                        historyList.EnableThrottling = true;
                        historyList.Update();

                        // itemsToCopy here holds the value from the last GUID folder processed,
                        // not a total for the list.
                        AddLog(LogType.Information, string.Format("Migration finished, migrated {0} history items. ", itemsToCopy));
                        AddLog(LogType.Information, string.Format("List migration time: {0}.", DateTime.Now - ListStartTime).ToString());
                    }
                }
                else
                {
                    AddLog(LogType.Information, "History list does not exist or it has no elements or it does not have all required fields. ");
                }
            }

            catch (Exception exc)
            {
                AddLog(LogType.Information, "Exception occured when trying to migrate xml list or history list.", exc);
            }
        }

        /// <summary>
        /// Method performing data migration in version 2.3.
        /// </summary>
        /// <param name="historyItem">Instance of history item in 2.2 form ready to read before migration.</param>
        private static void AddHistoryEventFromListToDatabase(SPListItem historyItem)
        {
            // Copies one history row into the database. Every value is reset to a sentinel first
            // so missing fields never inherit the previous row's data; reading happens in one try
            // and writing in another, so a row that cannot be read is logged and never sent.
            workflowInstanceId = Guid.Empty;
            associationId = Guid.Empty;
            templateId = Guid.Empty;
            appId = Guid.Empty;
            siteId = Guid.Empty;
            webId = Guid.Empty;
            listId = Guid.Empty;
            itemId = -1;
            userId = -1;
            userLogin = string.Empty;
            occured = DateTime.MinValue;
            eventType = -1;
            eventName = string.Empty;
            eventTitle = string.Empty;
            eventContent = string.Empty;
            wbVersion = string.Empty;

            // Get record from history list item
            try
            {

                // Application, site and web ids come from the web that holds the history list,
                // reached through the item's Web property.
                appId = historyItem.Web.Site.WebApplication.Id;
                siteId = historyItem.Web.Site.ID;
                webId = historyItem.Web.ID;

                // These four fields are read as strings; if a value is missing or not a string,
                // the as cast yields null, the Guid constructor throws and the row is skipped by
                // the catch below.
                workflowInstanceId = new Guid(historyItem[SPBuiltInFieldId.WorkflowInstance] as string);
                associationId = new Guid(historyItem[SPBuiltInFieldId.WorkflowAssociation] as string);
                templateId = new Guid(historyItem[SPBuiltInFieldId.WorkflowTemplate] as string);
                listId = new Guid(historyItem[SPBuiltInFieldId.List] as string);
                // id stays -1 only when the Item field is empty; if it holds text that is not an
                // integer, TryParse sets id to 0.
                id = -1;
                if (historyItem[SPBuiltInFieldId.Item] != null)
                {
                    Int32.TryParse(historyItem[SPBuiltInFieldId.Item].ToString(), out id);
                }
                itemId = id;

                if (historyItem[SPBuiltInFieldId.User] != null)
                {
                    // The User field value is parsed as a user lookup; userId and userLogin keep
                    // -1 and the empty string when no user is resolved.
                    userValue = new SPFieldUserValue(historyItem.Web, historyItem[SPBuiltInFieldId.User].ToString());
                    if ((userValue != null) && (userValue.User != null))
                    {
                        userId = userValue.User.ID;
                        userLogin = userValue.User.LoginName;
                    }
                }
                if (historyItem[SPBuiltInFieldId.Occurred] != null)
                {
                    // The cast expects the field to hold a DateTime; any other value throws and
                    // the row is skipped.
                    occured = (DateTime)historyItem[SPBuiltInFieldId.Occurred];
                }
                // Every migrated row is tagged with this fixed version string.
                wbVersion = "2.2.0.0";

                if (historyItem[SPBuiltInFieldId.Event] != null)
                {
                    // The Event field text must match an SPWorkflowHistoryEventType name or a
                    // numeric value, which Enum.Parse also accepts; anything else throws and the
                    // row is skipped.
                    spEventType = (SPWorkflowHistoryEventType)Enum.Parse(typeof(SPWorkflowHistoryEventType), historyItem[SPBuiltInFieldId.Event] as string);
                }
                else
                {
                    spEventType = SPWorkflowHistoryEventType.None;
                }
                
                switch(spEventType)
                {
                    // Cancelled events carry no name, title or content: those stay empty strings
                    // from the reset above.
                    case SPWorkflowHistoryEventType.WorkflowCancelled:
                        eventType = (int)WBHistoryItemType.WorkflowCancelled;
                        break;

                    case SPWorkflowHistoryEventType.WorkflowError:
                    // Every other event type, including WorkflowError and None, is classified by
                    // its Description text.
                    default:

                        if (historyItem[SPBuiltInFieldId.DLC_Description] != null)
                        {
                            description = historyItem[SPBuiltInFieldId.DLC_Description].ToString();
                        }
                        else
                        {
                            description = string.Empty;
                        }

                        type = string.Empty;
                        name = string.Empty;

                        // Without a colon only two exact texts are recognised; any other
                        // description, including an empty one, leaves eventType at -1 and the name
                        // empty.
                        if (!description.Contains(':'))
                        {
                            if (description.Equals("WFError"))
                            {
                                eventType = (int)WBHistoryItemType.ActionResultError;
                            }
                            else if (description.Equals("WBWorkflowInitParamsInfo"))
                            {
                                eventType = (int)WBHistoryItemType.InitParams;
                            }
                        }
                        else
                        {
                            // The prefix before the first colon selects the type and everything
                            // after it becomes the name, so State:Approved gives type State and
                            // name Approved, and a:b:c gives type a and name b:c.
                            type = description.Substring(0, description.IndexOf(":"));
                            name = description.Substring(description.IndexOf(":") + 1);
                                    switch (type)
                                    {
                                        case "State":
                                            eventType = (int)WBHistoryItemType.State;
                                            break;
                                        case "Decision":
                                            eventType = (int)WBHistoryItemType.Decision;
                                            break;
                                        case "Action":
                                            eventType = (int)WBHistoryItemType.Action;
                                            break;
                                        case "Activity":
                                            eventType = (int)WBHistoryItemType.Activity;
                                            break;
                                        case "WFError":
                                            eventType = (int)WBHistoryItemType.ActionResultError;
                                            break;
                                        case "WBActionParameters":
                                            eventType = (int)WBHistoryItemType.ActionParameter;
                                            break;
                                        case "WBBindParamInfo":
                                            eventType = (int)WBHistoryItemType.AppParameter;
                                            break;
                                        case "WBWorkflowInitParamsInfo":
                                            eventType = (int)WBHistoryItemType.InitParams;
                                            break;
                                        default:
                                            // Unrecognised prefixes are stored as Action events.
                                            eventType = (int)WBHistoryItemType.Action;
                                            break;
                                    }                       
                         }

                        content = string.Empty;

                        // The Data field text becomes the event content; it stays empty when the
                        // field is blank.
                        if (historyItem[SPBuiltInFieldId.Data] != null)
                        {
                            content = historyItem[SPBuiltInFieldId.Data].ToString();
                        }

                        // Name and title both get the text after the colon.
                        eventName = name;
                        eventTitle = name;
                        eventContent = content;

                        break;
                }

            }
            catch (Exception exc)
            {
                // Read failures are logged and the row is dropped without touching the database.
                AddLog(LogType.Information, "Cannot migrate history item.", exc);
                return;
            }

            // 2.3. migration command, with stored procedure
            try
            {
                // All sixteen parameters are overwritten on every call, so no value from an
                // earlier row is sent.
                addHistoryItemCommand.Parameters["WorkflowInstanceId"].Value = workflowInstanceId;
                addHistoryItemCommand.Parameters["AssociationId"].Value = associationId;
                addHistoryItemCommand.Parameters["TemplateId"].Value = templateId;
                addHistoryItemCommand.Parameters["AppId"].Value = appId;
                addHistoryItemCommand.Parameters["SiteId"].Value = siteId;
                addHistoryItemCommand.Parameters["WebId"].Value = webId;
                addHistoryItemCommand.Parameters["ListId"].Value = listId;
                addHistoryItemCommand.Parameters["ItemId"].Value = itemId;
                addHistoryItemCommand.Parameters["UserLogin"].Value = userLogin;
                addHistoryItemCommand.Parameters["UserId"].Value = userId;
                addHistoryItemCommand.Parameters["Occured"].Value = occured;
                addHistoryItemCommand.Parameters["EventType"].Value = eventType;
                addHistoryItemCommand.Parameters["EventName"].Value = eventName;
                addHistoryItemCommand.Parameters["EventTitle"].Value = eventTitle;
                addHistoryItemCommand.Parameters["EventContent"].Value = eventContent;
                addHistoryItemCommand.Parameters["WBVersion"].Value = wbVersion;
                // Runs the stored procedure on the shared open connection; an error is logged and
                // the caller moves on to the next row.
                addHistoryItemCommand.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                AddLog(LogType.Information, "Exception occured when adding history item record to database.", exc);
            }
        }

        /// <summary>
        /// Looks up six fields by internal name and stores their ids; returns true only when all
        /// six are found, and false when any is absent or the lookup throws.
        /// </summary>
        private static bool GetSelfTimerListFieldsGuids(SPList list)
        {
            stiWBListId = Guid.Empty;
            stiWBWorkflowId = Guid.Empty;
            stiWBStateInstanceId = Guid.Empty;
            stiWBItemId = Guid.Empty;
            stiWBStartTime = Guid.Empty;
            stiActionName = Guid.Empty;

            try
            {
                if (list.Fields.ContainsField("WBListId"))
                {
                    stiWBListId = list.Fields.GetFieldByInternalName("WBListId").Id;
                }

                if (list.Fields.ContainsField("WBWorkflowId"))
                {
                    stiWBWorkflowId = list.Fields.GetFieldByInternalName("WBWorkflowId").Id;
                }

                if (list.Fields.ContainsField("WBStateInstanceId"))
                {
                    stiWBStateInstanceId = list.Fields.GetFieldByInternalName("WBStateInstanceId").Id;
                }

                if (list.Fields.ContainsField("WBItemId"))
                {
                    stiWBItemId = list.Fields.GetFieldByInternalName("WBItemId").Id;
                }

                if (list.Fields.ContainsField("WBStartTime"))
                {
                    stiWBStartTime = list.Fields.GetFieldByInternalName("WBStartTime").Id;
                }

                if (list.Fields.ContainsField("ActionName"))
                {
                    stiActionName = list.Fields.GetFieldByInternalName("ActionName").Id;
                }
            }
            catch (Exception exc)
            {
                AddLog(LogType.Information, "Exception occured when trying to receive SelfTimers list fields guids.", exc);
                return false;
            }

            if (stiWBListId == Guid.Empty || stiWBWorkflowId == Guid.Empty || stiWBStateInstanceId == Guid.Empty || stiWBItemId == Guid.Empty || stiWBStartTime == Guid.Empty || stiActionName == Guid.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the text parses with the Guid string constructor, which accepts forms
        /// such as 32 hex digits with or without hyphens or braces; only a FormatException is
        /// turned into false.
        /// </summary>
        private static bool IsGuid(string guidWannabe)
        {
            bool ok = true;

            try
            {
                new Guid(guidWannabe);
            }
            catch (FormatException)
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Finds a list by the name of its root folder, the list's URL segment, compared exactly
        /// and case-sensitively; returns the first match, or null when the web is null, has no
        /// lists or no match, or the search throws.
        /// </summary>
        private static SPList _getList(SPWeb web, string listName)
        {
            try
            {
                if (web != null && web.Lists.Count > 0)
                {
                    SPList list = web.Lists.Cast<SPList>().Where(l => l.RootFolder.Name.Equals(listName, StringComparison.InvariantCulture)).FirstOrDefault();

                    if (list != null)
                    {
                        AddLog(LogType.Information, string.Format("List of name {0} found.", listName));
                        return list;
                    }
                }

                AddLog(LogType.Information, string.Format("List of name {0} not found.", listName));

            }
            catch (Exception exc)
            {
                AddLog(LogType.Information, string.Format("Exception whe searching for list of name {0}", listName), exc);
            }

            return null;
        }

        /// <summary>
        /// Labels list progress with the default view URL, falling back to the parent web URL; if
        /// both are empty, no update is sent.
        /// </summary>
        private static void UpdateListProgress(SPList list, int itemsMigrated, int itemsToMigrate)
        {
            if (list != null)
            {
                if (!string.IsNullOrEmpty(list.DefaultViewUrl))
                {
                    MigrationStep.UpdateListProgress(list.DefaultViewUrl, itemsMigrated, itemsToMigrate);
                }
                else if (!string.IsNullOrEmpty(list.ParentWebUrl))
                {
                    MigrationStep.UpdateListProgress(list.ParentWebUrl, itemsMigrated, itemsToMigrate);
                }
            }
        }

        /// <summary>
        /// Reports this web as MigratedWebs of WebsCounter, labelled by the web's name or, when
        /// that is empty as on a root web, by its URL.
        /// </summary>
        private static void UpdateWebProgress(SPWeb web)
        {
            if (web != null)
            {
                if (!string.IsNullOrEmpty(web.Name))
                {
                    MigrationStep.UpdateWebProgress(web.Name, MigratedWebs, WebsCounter);
                }
                else if (!string.IsNullOrEmpty(web.Url))
                {
                    MigrationStep.UpdateWebProgress(web.Url, MigratedWebs, WebsCounter);
                }
            }
        }

        /// <summary>
        /// Requires CountElementsToMigration to have stored CounterStep first.
        /// </summary>
        private static void UpdateCounterProgress(int itemCount, bool finished)
        {
            CounterStep.UpdateCounter(itemCount, finished);
        }

        /// <summary>
        /// Both overloads forward to the shared Logger, which Migrate closes at the end of the
        /// copying pass.
        /// </summary>
        private static void AddLog(LogType logType, string logMessage, Exception exception)
        {
            Logger.AddLog(logType, logMessage, exception);
        }

        private static void AddLog(LogType logType, string logMessage)
        {
            Logger.AddLog(logType, logMessage);
        }
        #endregion

       
    }
}
