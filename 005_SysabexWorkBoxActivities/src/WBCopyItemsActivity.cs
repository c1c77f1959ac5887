/*
 * Copies the list items that a filter selects from a source SharePoint list into a destination
 * list, or back into the same list, and reports the source and destination item IDs. ExecuteBody
 * checks the inputs and turns Filter into an SPQuery. It then compares the two URLs to choose a
 * same-list or cross-list copy and passes the matched items to CopyBetweenList. That method sends
 * documents to CopyFile, which replays version history through Copy and SetVersion, sends folders
 * to CopyFolder and sends other items to CopyCustomItem, then copies writable field values by
 * title. Names already present in the destination root get a time-stamp suffix unless overriding
 * is requested, and overriding is switched off for same-list copies. The IDs come back as a
 * three-slot string array that ExecuteBody stores in SourceItems and DestinationItems.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WorkflowActions;
using Microsoft.SharePoint.Workflow;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using Sysabex.WorkBox.Common;
using WBXPathParser = Sysabex.WorkBox.Common.WBXPathParser;
using System.Collections;

namespace Sysabex.WorkBox.Activities
{
    /// <summary>
    /// The workflow runtime runs this activity through ExecuteBody, which finishes synchronously
    /// and returns Closed, so no scheduling or event handling is involved.
    /// </summary>
    [WBMailLogger("workflow.log@mail.example", WBLogSource.Activity, WBLogLevel.Trace)]
    [DisplayName("Copy Items")]
    [WBSharePointLogger(WBLogSource.Activity, WBLogLevel.General, "w3wp.exe")]
    public sealed class WBCopyItemsActivity : WBActivityBase
    {
        public WBCopyItemsActivity()
            : base()
        {
        }

        /// <summary>
        /// URL of the source list. It is opened both as an SPSite and as the list through GetList,
        /// and it is compared with DestinationURL to detect a same-list copy.
        /// </summary>
        public static DependencyProperty ListURLProperty = DependencyProperty.Register("ListURL", typeof(System.String), typeof(WBCopyItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string ListURL
        {
            get
            {
                return ((string)(base.GetValue(WBCopyItemsActivity.ListURLProperty)));
            }
            set
            {
                base.SetValue(WBCopyItemsActivity.ListURLProperty, value);
            }
        }

        /// <summary>
        /// Filter expression that ParserXPathToSPQery turns into the CAML query text. Null stops
        /// the copy, and an empty string passes the check but copies nothing.
        /// </summary>
        public static DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(System.String), typeof(WBCopyItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string Filter
        {
            get
            {
                return ((string)(base.GetValue(WBCopyItemsActivity.FilterProperty)));
            }
            set
            {
                base.SetValue(WBCopyItemsActivity.FilterProperty, value);
            }
        }

        /// <summary>
        /// Destination list URL. It is used to open the destination site and list, it decides the
        /// copy type, and CopyFolder cuts the site prefix from it.
        /// </summary>
        public static DependencyProperty DestinationURLProperty = DependencyProperty.Register("DestinationURL", typeof(System.String), typeof(WBCopyItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string DestinationURL
        {
            get
            {
                return ((string)(base.GetValue(WBCopyItemsActivity.DestinationURLProperty)));
            }
            set
            {
                base.SetValue(WBCopyItemsActivity.DestinationURLProperty, value);
            }
        }

        /// <summary>
        /// Read through Convert.ToBoolean, so text such as "true" or "False" chooses overwriting,
        /// and any other non-boolean text throws a FormatException.
        /// </summary>
        public static DependencyProperty CopyOverrideProperty = DependencyProperty.Register("CopyOverride", typeof(System.String), typeof(WBCopyItemsActivity));
        [ValidationOption(ValidationOption.Required)]
        public string CopyOverride
        {
            get
            {
                return ((string)(base.GetValue(WBCopyItemsActivity.CopyOverrideProperty)));
            }
            set
            {
                base.SetValue(WBCopyItemsActivity.CopyOverrideProperty, value);
            }
        }

        /// <summary>
        /// Output: source item IDs joined with the separator built from WBXPathParser.Prefix, in
        /// the same order as DestinationItems. It defaults to empty.
        /// </summary>
        public static DependencyProperty SourceItemsProperty = DependencyProperty.Register("SourceItems", typeof(System.String), typeof(WBCopyItemsActivity), new PropertyMetadata(string.Empty));
        [ValidationOption(ValidationOption.Required)]
        public string SourceItems
        {
            get
            {
                return ((string)(base.GetValue(WBCopyItemsActivity.SourceItemsProperty)));
            }
            set
            {
                base.SetValue(WBCopyItemsActivity.SourceItemsProperty, value);
            }
        }

        /// <summary>
        /// Output: destination item IDs, one per source ID. A value of -1 means the copy helper
        /// returned no item.
        /// </summary>
        public static DependencyProperty DestinationItemsProperty = DependencyProperty.Register("DestinationItems", typeof(System.String), typeof(WBCopyItemsActivity), new PropertyMetadata(string.Empty));
        [ValidationOption(ValidationOption.Required)]
        public string DestinationItems
        {
            get
            {
                return ((string)(base.GetValue(WBCopyItemsActivity.DestinationItemsProperty)));
            }
            set
            {
                base.SetValue(WBCopyItemsActivity.DestinationItemsProperty, value);
            }
        }

        /// <summary>
        /// The whole body runs inside one elevated delegate. Locals such as cpSource are captured
        /// and written by nested delegates, so they keep whatever value those delegates reached.
        /// </summary>
        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            // SPSite objects built inside this delegate carry the elevated identity, which is why
            // the sites are opened here and not taken from the workflow context.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                WBLogger.TraceInfo(this, "**************************  Starting Activity  ************************** ");
                // ListURL and DestinationURL must be non-empty, while Filter and CopyOverride only
                // need to be non-null.
                if (!String.IsNullOrEmpty(this.ListURL) && this.Filter != null && !String.IsNullOrEmpty(this.DestinationURL) && this.CopyOverride != null)
                {
                    WBLogger.TraceInfo(this, "Parameters: ListURL=" + this.ListURL + ";Filter=" + this.Filter + ";DestinationURL=" + this.DestinationURL + ";CopyOverride=" + this.CopyOverride);

                    string errorMsg = string.Empty;
                    string cpSource = string.Empty,
                        cpDest = string.Empty;

                    // The source site and web are disposed by the using blocks even when an
                    // exception leaves the delegate.
                    WBLogger.TryCatchMailException(this, delegate()
                    {
                        using (SPSite destsite = new SPSite(this.ListURL))
                        {
                            // Unsafe updates are switched on for the site and the web before any
                            // writes and switched back off after the copy.
                            destsite.AllowUnsafeUpdates = true;
                            using (SPWeb destWeb = destsite.OpenWeb())
                            {
                                destWeb.AllowUnsafeUpdates = true;
                                SPList list = destWeb.GetList(this.ListURL);
                                string filter = this.Filter;
                                // An empty Filter only logs a message, so no query runs and both
                                // outputs are set to empty strings.
                                if(!String.IsNullOrEmpty(filter))
                                {
                                    SPQuery query = new SPQuery();
                                    // The first argument to ParserXPathToSPQery is an empty
                                    // string; an empty result is treated as no usable query.
                                    query.Query = WBXPathParser.DecodingFunction.ParserXPathToSPQery(string.Empty, filter, false);
                                    if (!String.IsNullOrEmpty(query.Query))
                                    {
                                        WBLogger.TraceInfo(this, "SPQuery='" + query.Query + "'");
                                        WBLogger.TryCatchMailException(this, delegate()
                                        {
                                            SPListItemCollection listItemsTemp = list.GetItems(query);
                                            // A None result blocks the copy, and its message is
                                            // only traced.
                                            ListSourceOption typeLoc = this.GetLocalizationType();
                                            switch (typeLoc)
                                            {
                                                case ListSourceOption.None:
                                                    errorMsg = "Wrong localization (copy operation is only allowed between two existing lists or the same list)";
                                                    WBLogger.TraceInfo(this, errorMsg);
                                                    break;
                                                case ListSourceOption.TheSameList:
                                                case ListSourceOption.AnotherList:
                                                    // CopyBetweenList fills its slots in a fixed order:
                                                    // index 0 holds the source IDs, index 1 the
                                                    // destination IDs and index 2 the error text.
                                                    string[] tab = CopyBetweenList(listItemsTemp, list, typeLoc);
                                                    cpSource = tab[0];
                                                    cpDest = tab[1];
                                                    errorMsg = tab[2]; 
                                                    break;
                                                default:
                                                    break;
                                            }
                                        });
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
                                // These resets run only when the block above finishes without
                                // throwing.
                                destWeb.AllowUnsafeUpdates = false;
                            }
                            destsite.AllowUnsafeUpdates = false;
                        }
                    });
                    // The outputs are assigned after the copy delegate returns, so a failed copy
                    // leaves them as the empty strings set above or as whatever the copy produced.
                    this.DestinationItems = cpDest;
                    this.SourceItems = cpSource;
                }
                else
                {
                    // Each null parameter is logged separately; these checks look only for null
                    // values.
                    if (this.ListURL == null)
                        WBLogger.TraceInfo(this, "List URL is null;");
                    if (this.Filter == null)
                        WBLogger.TraceInfo(this, "Filter is null;");
                    if (this.DestinationURL == null)
                        WBLogger.TraceInfo(this, "Destination URL is null;");
                    if (this.CopyOverride == null)
                        WBLogger.TraceInfo(this, "Override parameter is null;");
                }
                WBLogger.TraceInfo(this, "**************************  Ending Activity ************************** ");
                WBLogger.TraceInfo(this, "**************************  Parameters: DestinationItems=" + this.DestinationItems + ";SourceItems=" + this.SourceItems + " ************************** ");
            });
            return ActivityExecutionStatus.Closed;
        }

        private ListSourceOption GetLocalizationType()
        {
            ListSourceOption type = ListSourceOption.None;
            // The comparison is an exact, case-sensitive string match, so two spellings of the
            // same list count as different lists.
            if (this.ListURL == this.DestinationURL && this.DestinationURL.Length > 0)
                type = ListSourceOption.TheSameList;
            else if (this.DestinationURL.StartsWith("http"))
                type = ListSourceOption.AnotherList;

            return type;
        }

        /// <summary>
        /// Copies one folder into the root of listDest and returns the destination folder's list
        /// item. It returns null when the copied folder cannot be found afterwards or when the copy
        /// delegate fails.
        /// </summary>
        private SPListItem CopyFolder(SPListItem tempItem, SPList listDest, bool overrideFolder)
        {
            SPListItem item = tempItem,
                itemNew = null;

            string copyname = string.Empty;
            // With override on, the copy keeps the source name and any folder with that name is
            // deleted first.
            if (overrideFolder)
            {
                copyname = item.Folder.Name;
            }
            else
            {
                bool fileExist = false;
                // Only direct subfolders of the destination root folder are checked for a name
                // clash.
                for (int i = 0; i < listDest.RootFolder.SubFolders.Count; i++)
                {
                    if (listDest.RootFolder.SubFolders[i].Name == item.Folder.Name)
                    {
                        fileExist = true;
                        break;
                    }
                }
                if (fileExist)
                {
                    // The parts are not zero-padded, so a clash on "Docs" becomes "Docs_" plus
                    // year, month, day, hour, minute and second joined by underscores; two clashes
                    // in the same second would produce the same name.
                    string stringDate = DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString();
                    string stringTime = DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString();

                    copyname = item.Folder.Name + "_" + stringDate + "_" + stringTime;
                }
                else
                {
                    copyname = item.Folder.Name;
                }
            }

            // The destination is always directly under the list root folder, whatever nesting the
            // source folder had.
            string relativeDestinationUrl = listDest.RootFolder.Url + "/" + copyname;
            WBLogger.TryCatchMailException(this, delegate() 
            {
                SPFolder destinationFolder = null;
                // Deleting by the found folder's Url removes it and its contents before CopyTo
                // writes the new copy under the same name.
                if (overrideFolder)
                {
                    destinationFolder = this.GetFolder(listDest, copyname);
                    if (destinationFolder != null)
                    {
                        listDest.RootFolder.SubFolders.Delete(destinationFolder.Url);
                    }
                    listDest.Update();
                }

                String SiteUrl = DestinationURL.Substring(0, DestinationURL.IndexOf(listDest.RootFolder.Url));

                // SPFolder.CopyTo is given an absolute URL built from the site prefix and the
                // root-relative destination path.
                item.Folder.CopyTo(SiteUrl + relativeDestinationUrl);

                // The copy is found again by name, so the returned item is the folder that now
                // sits under that name in the root.
                destinationFolder = this.GetFolder(listDest, copyname);
                if (destinationFolder != null)
                {
                    itemNew = destinationFolder.Item;
                }
            });

            return itemNew;
        }

        /// <summary>
        /// Does a linear search of the root folder's direct subfolders by exact name and returns
        /// the first match, or null. Nested folders are never found.
        /// </summary>
        private SPFolder GetFolder(SPList list, string folderName)
        {
            SPFolder folder = null;

            // Count is read again on each pass and the indexer on each match, so the collection is
            // walked live rather than from a copy.
            for (int i = 0; i < list.RootFolder.SubFolders.Count; i++)
            {
                if (list.RootFolder.SubFolders[i].Name == folderName)
                {
                    folder = list.RootFolder.SubFolders[i];
                    break;
                }
            }
            
            return folder;
        }

        /// <summary>
        /// Chooses the destination file name, then lets Copy write the content and history. It
        /// returns the new file's list item, or null when the copy fails or yields no file.
        /// </summary>
        private SPListItem CopyFile(SPListItem tempItem, SPList listDest, bool overrideFile)
        {
            SPListItem item = tempItem,
                itemNew = null;

            string copyname = "";
            if (overrideFile)
            {
                copyname = item.File.Name;
            }
            else
            {
                bool fileExist = false;
                // Only files directly in the destination root folder are checked for a clash.
                for (int i = 0; i < listDest.RootFolder.Files.Count; i++)
                {
                    if (listDest.RootFolder.Files[i].Name == item.File.Name)
                    {
                        fileExist = true;
                        break;
                    }
                }
                if (fileExist)
                {
                    // The suffix goes before the last dot, so "report.docx" becomes "report_" plus
                    // the date and time parts plus ".docx". A name with no dot gets the suffix at
                    // its end.
                    int position = item.File.Name.LastIndexOf('.');

                    string stringDate = DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString();
                    string stringTime = DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString();

                    if (position > -1)
                        copyname = item.File.Name.Substring(0, position) + "_" + stringDate + "_" + stringTime + item.File.Name.Substring(position);
                    else
                        copyname = item.File.Name + "_" + stringDate + "_" + stringTime;
                }
                else
                {
                    copyname = item.File.Name;
                }
            }

            SPFile destinationFile = null;
            // itemNew is set only when TryCatchMailException reports success and Copy returned a
            // file.
            if (WBLogger.TryCatchMailException(this, delegate()
            {
                destinationFile = this.Copy(listDest, copyname, item.File, item.ParentList);
            }))
            {
                if (destinationFile != null)
                    itemNew = destinationFile.Item;
            }

            return itemNew;
        }

        /// <summary>
        /// Rebuilds a document in the destination by uploading each historical version in ascending
        /// version number, then the current content. Each upload overwrites the same destination
        /// URL, so the versions stack up in order.
        /// </summary>
        private SPFile Copy(SPList listDest, string fileName, SPFile sourcefile, SPList sourceList)
        {
            byte[] realContent = null;
            // The form digest check is switched off for the source web application while the
            // uploads run and switched back on after the final upload.
            sourceList.ParentWeb.Site.WebApplication.FormDigestSettings.Enabled = false;

            // SortedList orders the parsed version numbers ascending. keyColl is the live Keys
            // view, so it sees every key added below.
            SortedList historylist = new SortedList();
            System.Collections.ICollection keyColl = historylist.Keys;
            string relativeDestinationUrl = listDest.RootFolder.Url + "/" + fileName;

            // A file with no history skips straight to uploading the current content.
            if(sourcefile.Versions.Count != 0)
            {
                foreach (SPFileVersion file in sourcefile.Versions)
                {
                    string stringName = "";
                    // The version number is found by stripping the URL. For example,
                    // "_vti_history/1024/Docs/a.txt" loses "_vti_history/", then "/" plus the list
                    // title, then "/" plus the file name, leaving "1024". int.Parse only succeeds
                    // when the list title matches the folder segment, and a repeated number would
                    // make SortedList.Add throw.
                    stringName = Regex.Replace(file.Url, "_vti_history/", "");
                    stringName = Regex.Replace(stringName, "/" + sourceList.Title, "");
                    stringName = Regex.Replace(stringName, "/" + sourcefile.Name, "");
                    historylist.Add(int.Parse(stringName), "");
                }
            }

            // For each sorted number the versions are scanned again to find the matching one, so
            // this is quadratic in the number of versions.
            foreach (Object version in keyColl)
            {
                foreach (SPFileVersion file in sourcefile.Versions)
                {
                    string stringName = "";
                    stringName = Regex.Replace(file.Url, "_vti_history/", "");
                    stringName = Regex.Replace(stringName, "/" + sourceList.Title, "");
                    stringName = Regex.Replace(stringName, "/" + sourcefile.Name, "");
                    // String equality of the stripped URL and the key picks out the version whose
                    // bytes are replayed.
                    if (stringName == (String)version.ToString())
                    {
                        realContent = file.OpenBinary();
                        SetVersion(int.Parse(stringName), listDest, relativeDestinationUrl, realContent);
                    }
                }
            }

            SPFile destinationFile = null;
            // The current content is uploaded last with overwrite on, so it becomes the latest
            // version of the destination file.
            byte[] content = sourcefile.OpenBinary();
            // The publish state is carried over by comparing the name of the Level enum value with
            // "Published".
            if(sourcefile.Level.ToString() == "Published")
            {
                destinationFile = listDest.RootFolder.Files.Add(relativeDestinationUrl, content, true);
                destinationFile.Publish("");
            }
            else
            {
                destinationFile = listDest.RootFolder.Files.Add(relativeDestinationUrl, content, true);
            }
            // Reached only when every upload above succeeded.
            sourceList.ParentWeb.Site.WebApplication.FormDigestSettings.Enabled = true;

            return destinationFile;
        }

        /// <summary>
        /// Uploads one historical version's bytes over the destination file and publishes it when
        /// the version number is a multiple of 512.
        /// </summary>
        private void SetVersion(int version, SPList listDest, string relativeDestinationUrl, byte[] realContent)
        {
            SPFile destinationFile = null;
            int ch = 512;
            // version / ch is integer division done before the conversion to decimal, so
            // Math.Floor has no fraction left to remove.
            decimal rr = version / ch;
            int aa = (int)(Math.Floor(rr)) * 512;
            // For 1024, 1024 / 512 = 2 and 2 * 512 = 1024, which matches, so the file is
            // published; for 1025 the product is still 1024, so it is only added.
            if(version == aa)
            {
                destinationFile = listDest.RootFolder.Files.Add(relativeDestinationUrl, realContent, true);
                destinationFile.Publish("");
            }
            else
            {
                destinationFile = listDest.RootFolder.Files.Add(relativeDestinationUrl, realContent, true);
            }
        }

        /// <summary>
        /// Copies a plain list item. Each version's field values are written to a new item and
        /// saved, and then the attachments are copied.
        /// </summary>
        private SPListItem CopyCustomItem(SPList listDest, SPList listSource, SPListItem tempItem)
        {
            SPListItem item = tempItem;
            // The new item is created outside the guarded delegate and is returned even if copying
            // values fails, so the caller records its ID.
            SPListItem itemNew = listDest.Items.Add();

            WBLogger.TryCatchMailException(this, delegate()
            {
                // Versions are replayed from the last index down to index 0, with one Update per
                // pass. The values of Versions[0] are therefore the last ones written.
                for (int i = item.Versions.Count - 1; i >= 0; i--)
                {
                    foreach (SPField field in listSource.Fields)
                    {
                        SPListItemVersion column = item.Versions[i];
                        // Writable non-attachment fields are copied only when the destination has
                        // a field with the same title.
                        if (!field.ReadOnlyField && field.Type != SPFieldType.Attachments)
                        {
                            if (itemNew.Fields.ContainsField(field.Title))
                            {
                                itemNew[field.Title] = column[field.Title];
                            }
                        }
                        else if (field.Title == "Created" || field.Title == "Created By" || field.Title == "Modified" || field.Title == "Modified By")
                        {
                            // The four audit fields are copied by title even though they are
                            // read-only, so the new item keeps the original author and times.
                            itemNew[field.Title] = column[field.Title];
                        }
                    }
                    itemNew.Update();
                }
                itemNew.Update();
                // Each attachment's bytes are read from the source web at UrlPrefix plus the
                // attachment name and added to the new item under the same name.
                if (item.Attachments != null && item.Attachments.Count > 0)
                {
                    foreach (string attachments in item.Attachments)
                    {
                        SPFile x = item.ParentList.ParentWeb.GetFile(item.Attachments.UrlPrefix + attachments);
                        itemNew.Attachments.Add(attachments, x.OpenBinary());
                    }
                    itemNew.Update();
                }
            });
            return itemNew;
        }

        /// <summary>
        /// Copies each item in listItemsTemp into the list at DestinationURL and returns source
        /// IDs, destination IDs and any error text. Items that throw are skipped in both ID
        /// strings, so the two strings stay aligned by position.
        /// </summary>
        private string[] CopyBetweenList(SPListItemCollection listItemsTemp, SPList list, ListSourceOption typeLoc)
        {
            string[] tab = new string[3] { string.Empty, string.Empty, string.Empty };
            string cpSource = string.Empty,
                errorMsg = string.Empty,
                destSource = string.Empty,
                destinationUrl = DestinationURL;
            bool overrideFile = true;

            // A CopyOverride that Convert.ToBoolean reads as false turns overwriting off;
            // non-boolean text throws here, outside the per-item try.
            if (!Convert.ToBoolean(CopyOverride))
                overrideFile = false;

            // In the same list, overwriting would keep the source name and replace the source
            // itself, so time-stamped copies are forced.
            if (overrideFile && typeLoc == ListSourceOption.TheSameList)
                overrideFile = false;

            // Nothing is opened for an empty or null result set, and all three slots stay empty.
            if (listItemsTemp != null && listItemsTemp.Count > 0)
            {
                WBLogger.TryCatchMailException(this, delegate()
                {
                    // The destination site and list are opened from DestinationURL, which must
                    // name both a site and a list that GetList can resolve.
                    using (SPSite destsite = new SPSite(destinationUrl))
                    {
                        destsite.AllowUnsafeUpdates = true;
                        using (SPWeb destWeb = destsite.OpenWeb())
                        {
                            destWeb.AllowUnsafeUpdates = true;
                            SPList listDest = destWeb.GetList(destinationUrl);

                            if (typeLoc == ListSourceOption.AnotherList || typeLoc == ListSourceOption.TheSameList)
                            {
                                // Only lists of the same base type are copied, for example
                                // document library to document library; otherwise only the error
                                // text is returned.
                                if (listDest.BaseType == list.BaseType)
                                {
                                    foreach (SPListItem item in listItemsTemp)
                                    {
                                        // Each item's IDs are appended only after its copy
                                        // attempt, and the trailing separator is trimmed at the
                                        // end.
                                        if (item != null)
                                        {
                                            int sourceID = item.ID;
                                            int itemID = -1;
                                            try
                                            {
                                                SPListItem itemNew = null;
                                                // Documents are detected by an existing File,
                                                // folders by an existing Folder, and anything else
                                                // goes to CopyCustomItem.
                                                if (item.File != null && item.File.Exists)
                                                {
                                                    itemNew = this.CopyFile(item, listDest, overrideFile);
                                                    if (itemNew != null)
                                                    {
                                                        WBLogger.TryCatchMailException(this, delegate()
                                                            {
                                                                // Field values are matched by Title, not internal
                                                                // name. Writable, non-attachment fields present in
                                                                // the destination are copied.
                                                                for (int i = 0; i < item.Fields.Count; i++)
                                                                {
                                                                    if (!item.Fields[i].ReadOnlyField && item.Fields[i].Type != SPFieldType.Attachments && itemNew.Fields.ContainsField(item.Fields[i].Title))
                                                                    {
                                                                        itemNew[item.Fields[i].Title] = item[item.Fields[i].Title];
                                                                    }
                                                                }
                                                                // UpdateOverwriteVersion saves the field values into
                                                                // the version that the file copy just created,
                                                                // without adding another version.
                                                                itemNew.UpdateOverwriteVersion();
                                                            });
                                                    }
                                                }
                                                else if (item.Folder != null && item.Folder.Exists)
                                                {
                                                    itemNew = this.CopyFolder(item, listDest, overrideFile);
                                                    if (itemNew != null)
                                                    {
                                                        WBLogger.TryCatchMailException(this, delegate()
                                                            {
                                                                for (int i = 0; i < item.Fields.Count; i++)
                                                                {
                                                                    if (!item.Fields[i].ReadOnlyField && item.Fields[i].Type != SPFieldType.Attachments && itemNew.Fields.ContainsField(item.Fields[i].Title))
                                                                    {
                                                                        itemNew[item.Fields[i].Title] = item[item.Fields[i].Title];
                                                                    }
                                                                }
                                                                itemNew.UpdateOverwriteVersion();
                                                            });
                                                    }
                                                }
                                                else
                                                {
                                                    // CopyCustomItem already writes field values per
                                                    // version, so no second field loop follows.
                                                    itemNew = this.CopyCustomItem(listDest, list, item);
                                                }

                                                // When the helper returns null, itemID stays -1, and
                                                // that -1 is what DestinationItems records for this
                                                // source ID.
                                                if (itemNew != null)
                                                    itemID = itemNew.ID;
                                            }
                                            catch (Exception exc)
                                            {
                                                // Only the message is traced, and continue skips
                                                // appending this item's IDs.
                                                WBLogger.TraceInfo(this, exc.Message);
                                                continue;
                                            }

                                            // Each ID is followed by SinglePattern, SEMICOLON and
                                            // SinglePattern.
                                            cpSource += sourceID.ToString() + WBXPathParser.Prefix.SinglePattern + WBXPathParser.Prefix.SEMICOLON + WBXPathParser.Prefix.SinglePattern;
                                            destSource += itemID.ToString() + WBXPathParser.Prefix.SinglePattern + WBXPathParser.Prefix.SEMICOLON + WBXPathParser.Prefix.SinglePattern;
                                        }
                                    }
                                }
                                else
                                {
                                    errorMsg += "Destination list doesn't have the same Base Type as Source list;";
                                    WBLogger.TraceInfo(this, errorMsg);
                                }
                            }
                            destWeb.AllowUnsafeUpdates = false;
                        }
                        destsite.AllowUnsafeUpdates = false;
                    }
                });
            }
            // The trim removes the trailing separator, counting SinglePattern as one character on
            // each side of SEMICOLON. For IDs 5 and 7 the string is "5", separator, "7",
            // separator, and only the last separator is removed.
            if (cpSource.Length > 0)
                cpSource = cpSource.Substring(0, cpSource.Length - (WBXPathParser.Prefix.SEMICOLON.Length + 2));
            if (destSource.Length > 0)
                destSource = destSource.Substring(0, destSource.Length - (WBXPathParser.Prefix.SEMICOLON.Length + 2));

            tab[0] = cpSource;
            tab[1] = destSource;
            tab[2] = errorMsg;

            return tab;
        }
    }
}
