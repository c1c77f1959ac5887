/*
 * Deletes every file in one folder whose name matches a wildcard, with the folder and the pattern
 * both taken from Target, on either an FTP server or a local or network file system. ExecuteBody
 * runs under elevated SharePoint privileges and sets up credentials: a NetworkCredential for FTP,
 * or a cached share connection otherwise. It then builds a FileInfo list, narrows it first by the
 * wildcard and then by the base class's ApplyFilters, and deletes what remains. Each deletion that
 * succeeds goes through ReportDeleted, which feeds the shared builder and the count; the joined
 * list is published in DeletedFiles, and a second block afterwards disposes the share connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Reflection.Emit;

using System.Workflow.ComponentModel.Design;
using System.Net;
using System.IO;
using Microsoft.SharePoint.Security;
using Sysabex.WorkBox.Common;
using System.Workflow.ComponentModel.Serialization;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.SharePoint.WorkflowActions;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;
using System.ComponentModel.Design.Serialization;
using System.Text.RegularExpressions;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.Activity, WBLogLevel.Verbose, "w3wp.exe")]
    [WBMailLogger("workflow.alerts@mail.example", WBLogSource.Activity, WBLogLevel.Error)]
    [DisplayName("Delete Files")]
    public sealed class WBDeleteFilesActivity : WBFileActivityBase
    {
        #region Fields

        /// <summary>
        /// Registration target shared by all the dependency properties below, so each one is
        /// registered against this activity type.
        /// </summary>
        private static Type t = typeof(WBDeleteFilesActivity);
        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(string), t);
        public static DependencyProperty TargetUserProperty = DependencyProperty.Register("TargetUser", typeof(string), t);
        public static DependencyProperty TargetPasswordProperty = DependencyProperty.Register("TargetPassword", typeof(string), t);
        /// <summary>
        /// Output: full names of the deleted files, joined by DeletedFileSplitter.
        /// </summary>
        public static DependencyProperty DeletedFilesProperty = DependencyProperty.Register("DeletedFiles", typeof(string), t); 
        public static DependencyProperty DeletedFileSplitterProperty = DependencyProperty.Register("DeletedFileSplitter", typeof(string), t);
        /// <summary>
        /// Output: number of files actually deleted, reset to zero at the start of each run.
        /// </summary>
        public static DependencyProperty DeletedFileCountProperty = DependencyProperty.Register("DeletedFileCount", typeof(int), t); 
        
        #endregion

        public WBDeleteFilesActivity()
        {
            // Default separator for DeletedFiles; a workflow can overwrite it before execution.
            DeletedFileSplitter = "*";
        }

        #region Properties
        
        [ValidationOption(ValidationOption.Required)]
        public string Target
        {
            get { return (string)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
        [ValidationOption(ValidationOption.Required)]
        public string TargetUser
        {
            get { return (string)GetValue(TargetUserProperty); }
            set { SetValue(TargetUserProperty, value); }
        }
        [ValidationOption(ValidationOption.Required)]
        public string TargetPassword
        {
            get { return (string)GetValue(TargetPasswordProperty); }
            set { SetValue(TargetPasswordProperty, value); }
        }
        [ValidationOption(ValidationOption.Required)]
        public string DeletedFileSplitter
        {
            get { return (string)GetValue(DeletedFileSplitterProperty); }
            set { SetValue(DeletedFileSplitterProperty, value); }
        }
        [ValidationOption(ValidationOption.Required)]
        public string DeletedFiles
        {
            get { return (string)GetValue(DeletedFilesProperty); }
            set { SetValue(DeletedFilesProperty, value); }
        }
        [ValidationOption(ValidationOption.Required)]
        public int DeletedFileCount
        {
            get { return (int)GetValue(DeletedFileCountProperty); }
            set { SetValue(DeletedFileCountProperty, value); }
        }
        #endregion

        /// <summary>
        /// Collects deleted names during one run; it is recreated in ExecuteBody, so ReportDeleted
        /// must only be called after that point.
        /// </summary>
        private StringBuilder DeletedFileBuilder;
        
        /// <summary>
        /// Puts the separator only between entries, so deleting "a" then "b" with the default "*"
        /// gives "a*b" and a count of 2, with no leading or trailing separator.
        /// </summary>
        private void ReportDeleted(string c)
        {
            if (DeletedFileBuilder.Length > 0)
            {
                DeletedFileBuilder.Append(DeletedFileSplitter);
            }
            DeletedFileBuilder.Append(c);
            DeletedFileCount++;
        }

        protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                ShareNetUseResourceAuthenticationProvider targetProvider = null;

                WBLogger.TryCatchMailException(this, delegate()
                {
                    WBLogger.TraceInfo(this, "Delete files started.");
                    WBLogger.TraceInfo(this, "Target \"{0}\".", Target);
                    DeletedFileBuilder = new StringBuilder();
                    DeletedFileCount = 0;

                    NetworkCredential targetCredential = null;
                    // Credentials are used only when both user and password are non-empty;
                    // otherwise targetCredential and targetProvider stay null and access runs
                    // under the current process identity.
                    if (!string.IsNullOrEmpty(TargetUser) && !string.IsNullOrEmpty(TargetPassword))
                    {
                        if (Target.StartsWith("ftp://"))
                        {
                            targetCredential = new NetworkCredential(TargetUser, TargetPassword);
                        }
                        else
                        {
                            WBLogger.TraceInfo(this, "Authenticating to target network share.");
                            // The provider is kept in the outer variable so the second block can
                            // dispose it and drop the cached credentials after the deletions.
                            targetProvider = new ShareNetUseResourceAuthenticationProvider(Target, TargetUser, TargetPassword);
                            WBLogger.TraceInfo(this, "Provided credentials cached successfully.");
                        }
                    }
                    
                    FileInfo[] files = null;
                    string directory = Target;
                    string filename = Target;
                    List<FileInfo> finalfileinfo = new List<FileInfo>();

                    Wildcard wildcard = null;

                    if(Target.StartsWith("ftp://"))
                    {
                        WBLogger.TraceInfo(this, "Target is unsecured FTP server.");
                        directory = directory.Substring(0, directory.LastIndexOf('/'));
                        filename = filename.Substring(filename.LastIndexOf('/') + 1);
                        WBLogger.TraceInfo(this, "Acquireing full file list.");
                        List<string> filenames = FtpDirectoryReader.GetFileNames(directory, targetCredential);
                        WBLogger.TraceInfo(this, "Found {0} files.", filenames.Count);
                        WBLogger.TraceInfo(this, "Filtering file list using wildcard.");
                        wildcard = new Wildcard(filename, RegexOptions.IgnoreCase);

                        foreach (string currentfile in filenames)
                        {
                            if (wildcard.IsMatch(currentfile))
                            {
                                string sourcen = directory + "/" + currentfile;
                                FtpFileProxy rfi = null;
                                if (targetCredential != null)
                                {
                                     rfi = new FtpFileProxy(sourcen, targetCredential);
                                }
                                else
                                {
                                    rfi = new FtpFileProxy(sourcen);
                                }

                                // The FileInfo returned here stands for the remote file, so the
                                // later ApplyFilters and Delete calls reach it through the
                                // FtpFileProxy rather than the local disk.
                                FileInfo fi = (FileInfo)rfi.GetTransparentProxy();                                
                                finalfileinfo.Add(fi);
                            }
                        }
                        files = finalfileinfo.ToArray();
                        WBLogger.TraceInfo(this, "{0} files left after wildcard filtering.", files.Length);
                    }
                    else
                    {
                        WBLogger.TraceInfo(this, "Target is network share or local / removable disc resource.");
                        // Splits at the last '\\' in the same way, so Target must contain at least
                        // one backslash: "\\\\srv\\in\\*.log" gives directory "\\\\srv\\in" and
                        // pattern "*.log".
                        directory = directory.Substring(0, directory.LastIndexOf('\\'));
                        filename = filename.Substring(filename.LastIndexOf('\\') + 1);
                        DirectoryInfo di = new DirectoryInfo(directory);
                        WBLogger.TraceInfo(this, "Acquireing full file list.");
                        // A failed listing is only logged; files stays null, nothing is deleted
                        // and DeletedFiles ends up empty.
                        try
                        {
                            files = di.GetFiles();
                        }
                        catch (Exception exc)
                        {
                            WBLogger.TraceInfo(this, exc.Message);
                        }
                        if (files != null)
                        {
                            WBLogger.TraceInfo(this, "Found {0} files.", files.Length);
                            WBLogger.TraceInfo(this, "Filtering file list using wildcard.");
                            // The pattern is matched case-insensitively against the bare file
                            // name, never against the folder part.
                            wildcard = new Wildcard(filename, RegexOptions.IgnoreCase);
                            foreach (FileInfo fi in files)
                            {
                                if (wildcard.IsMatch(fi.Name))
                                    finalfileinfo.Add(fi);
                            }
                            files = finalfileinfo.ToArray();                            
                            WBLogger.TraceInfo(this, "{0} files left after wildcard filtering.", files.Length);
                        }                        
                    }

                    if (files != null)
                    {
                        // The base class's filters narrow the wildcard matches further before
                        // anything is deleted.
                        FileInfo[] filtered = ApplyFilters(files);
                        WBLogger.TraceInfo(this, "{0} files left after other filter application.", filtered.Length);

                        foreach (FileInfo fi in filtered)
                        {
                            // A failure on one file is logged and skipped, so the loop goes on;
                            // that file is neither counted nor added to DeletedFiles.
                            try
                            {
                                WBLogger.TraceInfo(this, "Deleting file \"{0}\".", fi.FullName);
                                fi.Delete();
                                ReportDeleted(fi.FullName);
                            }
                            catch 
                            {
                                WBLogger.TraceInfo(this, "File \"{0}\" delete failed.", fi.FullName);
                            }
                        }
                    }

                    
                    // Published even when nothing was deleted, in which case it is the empty
                    // string and DeletedFileCount is 0.
                    DeletedFiles = DeletedFileBuilder.ToString();
                    WBLogger.TraceInfo(this, "Delete files completed.");
                });

                WBLogger.TryCatchMailException(this, delegate()
                {
                    if (targetProvider != null)
                    {
                        WBLogger.TraceInfo(this, "Removing target credentials from credential cache.");
                        targetProvider.Dispose();
                        targetProvider = null;
                    }
                });
            });
            // The work finishes inside this call, so the activity always reports Closed and never
            // waits for an event.
            return ActivityExecutionStatus.Closed;
        }


    }
}
