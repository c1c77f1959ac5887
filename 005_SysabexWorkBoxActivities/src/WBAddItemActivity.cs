/*
 * Creates one new item in the SharePoint list or library whose URL is in ListURL, stamps it with
 * the content type in ListContentTypeId, and writes the new item's ID to ItemId. ExecuteBody runs
 * elevated, opens the list and branches on its base type. Document libraries go through
 * AddItemToDocumentLibrary, which builds a folder or a file from the content type's template.
 * Other lists go through AddItemToStandardList. Each SharePoint step runs inside
 * WBLogger.TryCatchMailException, and the flag it returns decides whether the next step runs, so a
 * failed step leaves the ID at -1.
 */
using System;
using System.ComponentModel;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Net;
using System.IO;
using Microsoft.SharePoint;
using Sysabex.WorkBox.Common;

namespace Sysabex.WorkBox.Activities
{
    [DisplayName("Add Item")]
    [WBMailLogger("workflow.alerts@mail.example", WBLogSource.SESSION, WBLogLevel.Error)]
    [WBSharePointLogger(WBLogSource.SESSION, WBLogLevel.Information, "w3wp.exe")]
    public sealed partial class WBAddItemActivity : WBActivityBase
    {
        #region Private members 
        /// <summary>
        /// Shared by every instance; supplies the numeric suffixes in generated file, folder, page
        /// and title names.
        /// </summary>
        private static readonly System.Random r = new System.Random();
        // A static type instance is required to get the dependency properties
        private static Type t = typeof(WBAddItemActivity);
        #endregion

        #region Constructors

        public WBAddItemActivity()
        {
		}
		#endregion

        #region Dependency Properties

        /// <summary>
        /// Registered against t, which is declared above these fields; static initialisers run in
        /// textual order, so t is already set. ListURL is used to open the site, to find the list,
        /// and in AddFile to work out the scheme and host.
        /// </summary>
        public static DependencyProperty ListURLProperty = DependencyProperty.Register("ListURL", typeof(string), t);

        /// <summary>
        /// Gets or sets the ListURL 
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public string ListURL
        {
            get { return ((string)(base.GetValue(WBAddItemActivity.ListURLProperty))); }
            set { base.SetValue(WBAddItemActivity.ListURLProperty, value); }
        }

        /// <summary>
        /// Defaults to -1 through PropertyMetadata. It is written only when the outer SharePoint
        /// block in ExecuteBody reports success, and every Add method returns -1 when it creates
        /// nothing.
        /// </summary>
        public static DependencyProperty ItemIdProperty = DependencyProperty.Register("ItemId", typeof(int), t, new PropertyMetadata(-1));
        /// <summary>
        /// Gets or sets the ItemId 
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public int ItemId
        {
            get { return ((int)(base.GetValue(WBAddItemActivity.ItemIdProperty))); }
            set { base.SetValue(WBAddItemActivity.ItemIdProperty, value); }
        }

        /// <summary>
        /// Parsed by the SPContentTypeId constructor. For libraries it must equal the ID of one of
        /// the list's own content types, or the Folder ID.
        /// </summary>
        public static DependencyProperty ListContentTypeIdProperty = DependencyProperty.Register("ListContentTypeId", typeof(string), t);

        /// <summary>
        /// Gets or sets the ListContentTypeId 
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public string ListContentTypeId
        {
            get { return ((string)(base.GetValue(WBAddItemActivity.ListContentTypeIdProperty))); }
            set { base.SetValue(WBAddItemActivity.ListContentTypeIdProperty, value); }
        }

        #endregion


        #region Methods

        /// <summary>
        /// ExecuteBody that runs when the activity executes within the workflow
        /// </summary>
        /// <param name="context">The execution context for this activity</param>
        /// <returns>Closed, when the activity has run to completion</returns>
        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            // The SPSite is created inside this delegate, so it is opened under the elevated
            // identity.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                WBLogger.TraceInfo(this,"**************************  Starting Activity ************************** ");

                // Both inputs must be non-empty. Otherwise only traces are written, ItemId keeps
                // its value and the activity still closes. An empty, non-null value matches
                // neither null test below and produces no message.
                if (!String.IsNullOrEmpty(ListURL) && !String.IsNullOrEmpty(ListContentTypeId))
                {
                    WBLogger.TraceInfo(this, "Parameters: ListURL=" + ListURL + ";ListContentTypeId=" + ListContentTypeId.ToString());

                    int itemID = -1;

                    // itemID is copied into ItemId only when this block returns true; an inner
                    // failure that left itemID at -1 still writes -1.
                    if (WBLogger.TryCatchMailException(this, delegate
                    {
                        using (SPSite site = new SPSite(ListURL))
                        {
                            // Unsafe updates are enabled on the site and the web for the writes
                            // below, and reset to false before each object is disposed.
                            site.AllowUnsafeUpdates = true;

                            using (SPWeb web = site.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;

                                SPList list = web.GetList(ListURL);

                                SPContentTypeId ctI = new SPContentTypeId(ListContentTypeId);

                                switch (list.BaseType)
                                {
                                    case SPBaseType.DocumentLibrary:
                                        itemID = AddItemToDocumentLibrary(list, ctI);
                                        break;
                                    default:
                                        itemID = AddItemToStandardList(list, ctI);
                                        break;
                                }

                                web.AllowUnsafeUpdates = false;
                            }

                            site.AllowUnsafeUpdates = false;
                        }
                    })) ItemId = itemID;
                }
                else
                {
                    if (ListURL == null) WBLogger.TraceInfo(this, "List URL is null;");
                    if (ListContentTypeId == null) WBLogger.TraceInfo(this, "ListContentTypeId is null;");
                }
                WBLogger.TraceInfo(this,"**************************  Ending Activity ************************** ");
                WBLogger.TraceInfo(this, "**************************  Parameters: ItemId=" + ItemId.ToString() + " ************************** ");
            });
            return ActivityExecutionStatus.Closed;
        }

        #region Private Members

        /// <summary>
        /// Creates a document for content type ct in the library's root folder. The parent of ct
        /// picks the method: basic pages and wiki documents use the built-in page templates, web
        /// part pages use a batch command, and any other type downloads templateD over HTTP.
        /// Returns true only if the wrapped block succeeded and a file was actually produced.
        /// </summary>
        private bool AddFile(out SPListItem result, SPList l, string templateD, SPContentTypeId cType, SPContentType ct)
        {
            result = null;
            SPListItem newItem = null;

            SPContentType ctemp = ct.Parent;

            bool done = WBLogger.TryCatchMailException(this, delegate
            {
                int random = r.Next();

                int hashind = ListURL.IndexOf("//");
                string temp = ListURL.Substring(hashind + 2);
                string server = ListURL.Substring(0, hashind + 2) + temp.Substring(0, temp.IndexOf('/'));

                // Copies the template's extension. With random 12345 and template
                // /x/_cts/Doc/t.dotx, the name is the fixed prefix, then 12345, then .dotx. A
                // template name with no dot gives a name with no extension.
                int dotind = templateD.LastIndexOf('.');

                string fileName = string.Empty;
                if (dotind > -1)
                {
                    fileName = "nowy_plik_" + random.ToString() + templateD.Substring(dotind);
                }
                else
                {
                    fileName = "nowy_plik_" + random.ToString();
                }

                string url = l.RootFolder.Url + "/" + fileName;
                SPFile newFile = null;

                // Matches only exact IDs of ct's direct parent, so a type two levels below
                // BasicPage, WebPartPage or WikiDocument falls through to the download branch.
                if (ctemp.Id == SPBuiltInContentTypeId.BasicPage)
                {
                    newFile = l.RootFolder.Files.Add(url, SPTemplateFileType.StandardPage);
                }
                else if (ctemp.Id == SPBuiltInContentTypeId.WebPartPage)
                {
                    // The batch asks the web to create a web part page titled with the random
                    // suffix. The batch does not return the file, so the root folder is scanned
                    // for that title plus .aspx. If nothing matches, newFile stays null.
                    string batch = @"<?xml version=""1.0"" encoding=""UTF-8""?><Batch><Method><SetList Scope=""Request"">" + l.ID + @"</SetList><SetVar Name=""ID"">New</SetVar><SetVar Name=""Cmd"">NewWebPage</SetVar><SetVar Name=""Type"">WebPartPage</SetVar><SetVar Name=""WebPartPageTemplate"">2</SetVar><SetVar Name=""Title"">nowa_strona_" + random.ToString() + @"</SetVar><SetVar Name=""Overwrite"">true</SetVar></Method></Batch>";
                    l.ParentWeb.ProcessBatchData(batch);

                    for (int i = 0; i < l.RootFolder.Files.Count; i++)
                    {
                        if (l.RootFolder.Files[i].Name == "nowa_strona_" + random.ToString() + ".aspx")
                        {
                            newFile = l.RootFolder.Files[i];
                            break;
                        }
                    }
                }
                else if (ctemp.Id == SPBuiltInContentTypeId.WikiDocument)
                {
                    newFile = l.RootFolder.Files.Add(url, SPTemplateFileType.WikiPage);
                }
                else
                {
                    // The template bytes are read fully into memory and added with overwrite: true
                    // at the generated url.
                    WebRequest req = WebRequest.Create(server + templateD);
                    req.Credentials = CredentialCache.DefaultNetworkCredentials;
                    HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

                    using (Stream s = resp.GetResponseStream())
                    {
                        byte[] document = ReadFully(s);
                        newFile = l.RootFolder.Files.Add(url, document, overwrite: true);
                    }
                }

                if (newFile != null)
                {
                    newItem = newFile.Item;
                    // Columns are addressed by the display title found from the internal name, so
                    // a renamed Title column still resolves. A second r.Next() makes the title
                    // suffix independent of the file name. The values are saved only by the
                    // caller's UpdateOverwriteVersion.
                    newItem[newItem.Fields.GetFieldByInternalName("Title").Title] = "nowy_element_" + r.Next();
                    newItem[newItem.Fields.GetFieldByInternalName("ContentTypeId").Title] = cType;
                }
            });

            result = newItem;

            // A successful block that produced no item, such as a web part page that was not
            // found, also counts as failure.
            if (result == null) done = false;

            return done;
        }

        /// <summary>
        /// Adds a folder with a random name under the list root and sets its Title and
        /// ContentTypeId without saving. The caller must then call Update or
        /// UpdateOverwriteVersion.
        /// </summary>
        private bool AddFolder(out SPListItem result, SPList l, SPContentTypeId cType)
        {
            result = null;
            SPListItem newItem = null;

            bool done = WBLogger.TryCatchMailException(this, delegate
             {
                string folderName = "";
                folderName = "nowy_folder_" + r.Next();
                string url = l.RootFolder.Url + "/" + folderName;

                SPFolder newFolder = l.RootFolder.SubFolders.Add(url);
                newItem = newFolder.Item;
                newItem[newItem.Fields.GetFieldByInternalName("Title").Title] = "nowy_element_" + r.Next();
                newItem[newItem.Fields.GetFieldByInternalName("ContentTypeId").Title] = cType;

            });

            result = newItem;

            return done;
        }

       /// <summary>
       /// Keeps two flags: done2 is the wrapped block's result, and done1 is cleared when the list
       /// refuses cType. A refused type therefore returns false and a null item even though the
       /// block itself completed.
       /// </summary>
       private bool AddStandartItem(out SPListItem result, SPList l, SPContentTypeId cType)
       {
           result = null;
           SPListItem newItem = null;

           bool done1 = true;
           string errorMsg = string.Empty;

           bool done2 = WBLogger.TryCatchMailException(this, delegate
           {
               if (l.IsContentTypeAllowed(cType))
               {
                   newItem = l.Items.Add();
                   newItem[newItem.Fields.GetFieldByInternalName("Title").Title] = "nowy_element_" + r.Next();
                   newItem[newItem.Fields.GetFieldByInternalName("ContentTypeId").Title] = cType;
               }
               else
               {
                   done1 = false;
                   errorMsg = "Content Type with ID='" + cType.ToString() + "' is not allowed ContentType for " + l.Title;
                   WBLogger.TraceInfo(this, errorMsg);
               }

           });

           result = newItem;

           return (done2 == true) && (done1 == true);
        }

       /// <summary>
       /// Chooses folder or file creation from the root of contentT's ancestry rather than from
       /// contentT itself. The itemNew argument only receives AddFolder's or AddFile's out value.
       /// Returns -1 when the root is neither Folder nor Document or when any step fails.
       /// </summary>
       private int AddNewItemByDocumetTempalte(string templateDoc, SPList l, SPListItem itemNew, SPContentType contentT, SPContentTypeId contentId)
        {
            int itemID = -1;
            string msg = "";
            SPContentType contentTypeToCheck = null;

            if (contentT.Parent != null)
            {
                contentTypeToCheck = contentT.Parent;
                // Climbs until the current type's parent is Item or there is no parent. For a type
                // that descends from Document, the climb stops at Document because Document's
                // parent is Item.
                while (contentTypeToCheck.Parent != null && contentTypeToCheck.Parent.Id != SPBuiltInContentTypeId.Item)
                {
                    contentTypeToCheck = contentTypeToCheck.Parent;
                }
            }

            if (contentTypeToCheck != null)
            {
                if (contentTypeToCheck.Id == SPBuiltInContentTypeId.Folder)
                {
                    if (AddFolder(out itemNew, l, contentId))
                    {
                        WBLogger.TryCatchMailException(this, delegate
                        {
                            // UpdateOverwriteVersion saves the new fields without adding a
                            // version. itemID is set only after the save succeeds.
                            itemNew.UpdateOverwriteVersion();
                            l.Update();

                            itemID = itemNew.ID;
                        });
                    }
                }
                else if (contentTypeToCheck.Id == SPBuiltInContentTypeId.Document)
                {
                    if (AddFile(out itemNew, l, templateDoc, contentId, contentT))
                    {
                        WBLogger.TryCatchMailException(this, delegate
                        {
                            itemNew.UpdateOverwriteVersion();
                            l.Update();

                            itemID = itemNew.ID;
                        });
                    }
                }
                else
                {
                    msg = "This activity doesn't support Content Type which root isn't file or folder ";
                    WBLogger.TraceInfo(this, msg);
                }
            }
            else
            {
                msg = "This activity doesn't support Content Type which root isn't file or folder ";
                WBLogger.TraceInfo(this, msg);
            }

            return itemID;
        }

        /// <summary>
        /// The Folder content type ID is handled directly. Any other ID must match one of the
        /// list's content types exactly, be allowed, and have a template that is neither empty nor
        /// the upload page. Each of these checks, when it fails, ends the search with -1. An ID
        /// that matches nothing also returns -1, with no trace.
        /// </summary>
        private int AddItemToDocumentLibrary(SPList l, SPContentTypeId ctId)
        {
            int itemID = -1;
            string errorMsg = string.Empty;

            if (ctId == SPBuiltInContentTypeId.Folder)
            {
                SPListItem itemNew = null;

                if (AddFolder(out itemNew, l, ctId))
                {
                    WBLogger.TryCatchMailException(this, delegate
                    {
                        itemNew.Update();
                        l.Update();

                        itemID = itemNew.ID;
                    });
                }
            }
            else
            {
                for (int i = 0; i < l.ContentTypes.Count; i++)
                {
                    if (l.ContentTypes[i].Id == ctId)
                    {
                        SPContentType contentT = l.ContentTypes[i];
                        if (l.IsContentTypeAllowed(contentT))
                        {
                            SPListItem itemNew = null;
                           
                            string templateD = contentT.DocumentTemplateUrl;


                            if (templateD != string.Empty)
                            {
                                // A template URL that points at the upload page marks a type that
                                // can only be uploaded, so the failure is traced and the search
                                // stops.
                                if (templateD.IndexOf("_layouts/upload.aspx") > -1)
                                {
                                    errorMsg += "'" + contentT.Name.ToString() + "' doesn't have template file (it can only be uploaded)";
                                    WBLogger.TraceInfo(this, errorMsg);
                                    break;
                                }
                                else
                                {
                                    itemID = AddNewItemByDocumetTempalte(templateD, l, itemNew, contentT, ctId);
                                    break;
                                }
                            }
                            else
                            {
                                // An empty template also ends the search, with no trace, returning
                                // -1.
                                break;
                            }
                        }
                        else
                        {
                            errorMsg = "'" + contentT.Name.ToString() + "' is not allowed ContentType for " + l.Title;
                            WBLogger.TraceInfo(this, errorMsg);
                            break;
                        }
                    }
                }
            }

            return itemID;
        }

        /// <summary>
        /// Saves the item with Update and reads its ID only if AddStandartItem succeeded; if either
        /// step fails, -1 is returned.
        /// </summary>
        private int AddItemToStandardList(SPList l, SPContentTypeId ctId)
        {
            int itemID = -1;

            SPListItem itemNew = null;

            if (AddStandartItem(out itemNew, l, ctId))
            {
                WBLogger.TryCatchMailException(this, delegate
                {
                    itemNew.Update();
                    l.Update();

                    itemID = itemNew.ID;
                });
            }

            return itemID;
        }

        #endregion
        #endregion
    }
}
