/*
 * Copies one file, or every file matching a wildcard pattern, from Source to Destination, and can
 * first open network shares with per-side credentials. ExecuteBody runs everything under elevated
 * privileges. It resets the result builders, opens the share providers, splits the paths and lists
 * the candidate files through the base ApplyFilters. It then calls CopyFile for each file, and
 * CopyFile applies the ConflictOption policy and records every copy through ReportCopied. The
 * joined source and destination lists and the count are published as outputs. The destination and
 * then the source providers are disposed, each in its own TryCatchMailException call.
 */
#pragma warning disable 0168, 0162, 0219
namespace Sysabex.WorkBox.Activities
{
	using System;
	using System.IO;
	using System.Text;
	using System.Workflow.ComponentModel;
	using System.Workflow.ComponentModel.Compiler;
	using System.ComponentModel;
	using System.Workflow.ComponentModel.Design;
	using System.Management;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint;
    using Sysabex.WorkBox.Common;


	[DisplayName("Copy Files")]
	[WBMailLoggerAttribute("workflow.logs@vendor.example", WBLogSource.All, WBLogLevel.Error)]
    [WBSharePointLogger(WBLogSource.All, WBLogLevel.Info_Progress, "w3wp.exe")]
	public sealed class WBCopyFilesActivity : WBFileActivityBase
	{
		public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
		[ValidationOptionAttribute(ValidationOption.Required)]
		public String Source
		{
			get
			{
				return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.SourceProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.SourceProperty, value);
			}
		}

        public static DependencyProperty SourceUserProperty = DependencyProperty.Register("SourceUser", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
        [ValidationOptionAttribute(ValidationOption.Required)]
        public String SourceUser
        {
            get
            {
                return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.SourceUserProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.SourceUserProperty, value);
            }
        }

        public static DependencyProperty SourcePasswordProperty = DependencyProperty.Register("SourcePassword", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
        [ValidationOptionAttribute(ValidationOption.Required)]
        public String SourcePassword
        {
            get
            {
                return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.SourcePasswordProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.SourcePasswordProperty, value);
            }
        }
		
		public static DependencyProperty DestinationProperty = DependencyProperty.Register("Destination", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
		[ValidationOptionAttribute(ValidationOption.Required)]
		public String Destination
		{
			get
			{
				return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.DestinationProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.DestinationProperty, value);
			}
		}

        public static DependencyProperty DestinationUserProperty = DependencyProperty.Register("DestinationUser", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
        [ValidationOptionAttribute(ValidationOption.Required)]
        public String DestinationUser
        {
            get
            {
                return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.DestinationUserProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.DestinationUserProperty, value);
            }
        }

        public static DependencyProperty DestinationPasswordProperty = DependencyProperty.Register("DestinationPassword", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
        [ValidationOptionAttribute(ValidationOption.Required)]
        public String DestinationPassword
        {
            get
            {
                return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.DestinationPasswordProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.DestinationPasswordProperty, value);
            }
        }
		
		/// <summary>
		/// The option is stored as its enum name string, so the getter parses it back and the
		/// setter writes value.ToString().
		/// </summary>
		public static DependencyProperty ConflictOptionProperty = DependencyProperty.Register("ConflictOption", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
		[ValidationOptionAttribute(ValidationOption.Required)]
		public CopyFileOption ConflictOption
		{
			get
			{
				string enumString = ((System.String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.ConflictOptionProperty)));
                // An unset or empty value falls back to Override.
                if (enumString == null || enumString.Length == 0) return CopyFileOption.Override;
                // Enum.Parse is case-sensitive here and throws for a name that is not a
                // CopyFileOption member.
                return (CopyFileOption)Enum.Parse(typeof(CopyFileOption), enumString);
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.ConflictOptionProperty, value.ToString());
			}
		}
		
		/// <summary>
		/// Receives every copied source path, joined by CopiedFileSplitter. CopiedFileDestinations
		/// holds the matching destination paths in the same order.
		/// </summary>
		public static DependencyProperty CopiedFileSourcesProperty = DependencyProperty.Register("CopiedFileSources", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
		[ValidationOptionAttribute(ValidationOption.Required)]
		public String CopiedFileSources
		{
			get
			{
				return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.CopiedFileSourcesProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.CopiedFileSourcesProperty, value);
			}
		}
		
		public static DependencyProperty CopiedFileDestinationsProperty = DependencyProperty.Register("CopiedFileDestinations", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
		[ValidationOptionAttribute(ValidationOption.Required)]
		public String CopiedFileDestinations
		{
			get
			{
				return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.CopiedFileDestinationsProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.CopiedFileDestinationsProperty, value);
			}
		}
		
		public static DependencyProperty CopiedFileSplitterProperty = DependencyProperty.Register("CopiedFileSplitter", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBCopyFilesActivity));
		[ValidationOptionAttribute(ValidationOption.Required)]
		public String CopiedFileSplitter
		{
			get
			{
				return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.CopiedFileSplitterProperty)));
			}
			set
			{
				base.SetValue(Sysabex.WorkBox.Activities.WBCopyFilesActivity.CopiedFileSplitterProperty, value);
			}
		}
		
		/// <summary>
		/// Counts only the files actually copied. Skipped and failed files are not included.
		/// </summary>
		public static DependencyProperty CopiedFileCountProperty = DependencyProperty.Register("CopiedFileCount", typeof(System.Int32), typeof(WBCopyFilesActivity));
        [ValidationOptionAttribute(ValidationOption.Required)]
		public int CopiedFileCount
		{
			get
			{
				return ((int)(base.GetValue(WBCopyFilesActivity.CopiedFileCountProperty)));
			}
			set
			{
				base.SetValue(WBCopyFilesActivity.CopiedFileCountProperty, value);
			}
		}		

		public WBCopyFilesActivity()
		{
            // A "*" cannot occur in a Windows file path, so the joined lists can be split back on
            // it without ambiguity.
            this.CopiedFileSplitter = "*";
		}

        /// <summary>
        /// Both builders are created fresh at the start of ExecuteBody, and ReportCopied needs them
        /// there before any copy.
        /// </summary>
        private StringBuilder CopiedFileSourcesBuilder = null;
        private StringBuilder CopiedFileDestinationsBuilder = null;
        /// <summary>
        /// A separator is added only when the builder already has text, so there is never a leading
        /// separator. For example, copying a then b gives "a*b" and a count of 2.
        /// </summary>
        private void ReportCopied(string source, string destination)
        {
            if (CopiedFileSourcesBuilder.Length > 0) CopiedFileSourcesBuilder.Append(CopiedFileSplitter);
            CopiedFileSourcesBuilder.Append(source);
            if (CopiedFileDestinationsBuilder.Length > 0) CopiedFileDestinationsBuilder.Append(CopiedFileSplitter);
            CopiedFileDestinationsBuilder.Append(destination);
            // The count is read and written back through the dependency property, so the output is
            // updated after each copy.
            CopiedFileCount++;
        }

        private void CopyFile(FileInfo sourceFile, DirectoryInfo destinationDirectory, string destinationFilename)
		{
            WBLogger.TraceInfo(this, "Copying file \"{0}\".", sourceFile.FullName);

            string destinationFilepath = null;

            // The extension runs from the last dot: "report.txt" gives ".txt", and a name with no
            // dot gives an empty extension.
            int extensionIndex = destinationFilename.LastIndexOf('.');
            string destinationExtension = extensionIndex >= 0 ? destinationFilename.Substring(extensionIndex) : string.Empty;
            // A backslash is added only when the folder path lacks one, so there is never a
            // doubled separator.
            if (destinationDirectory.FullName.EndsWith("\\")) destinationFilepath = destinationDirectory.FullName + destinationFilename;
            else destinationFilepath = destinationDirectory.FullName + "\\" + destinationFilename;

            try
			{
				switch (this.ConflictOption)
				{
					case CopyFileOption.Override:
						// Passing true lets CopyTo overwrite an existing destination file.
						sourceFile.CopyTo(destinationFilepath, true);
                        ReportCopied(sourceFile.FullName, destinationFilepath);
						break;
					case CopyFileOption.Rename:
						StringHelper destinationFilenameHelper = new StringHelper(destinationFilename);
						int i = 0;
                        // The original name is tried first, then "{trimmed name} {i}{extension}"
                        // with i counting up from 0. If TrimEnd drops ".txt" from "report.txt",
                        // the tries are "report.txt", "report 0.txt", "report 1.txt" and so on
                        // until one is free.
                        while (File.Exists(destinationFilepath))
                        {
						    string filenameCandidate = string.Format("{0} {1}{2}", destinationFilenameHelper.TrimEnd(destinationExtension), i, destinationExtension);
                            if (destinationDirectory.FullName.EndsWith("\\")) destinationFilepath = destinationDirectory.FullName + filenameCandidate;
                            else destinationFilepath = destinationDirectory.FullName + "\\" + filenameCandidate;
                            i++;
                        }
                        // The loop guarantees a free name was chosen before this copy, so no
                        // overwrite flag is passed.
                        sourceFile.CopyTo(destinationFilepath);
                        ReportCopied(sourceFile.FullName, destinationFilepath);
						break;
					case CopyFileOption.Skip:
						// An existing destination is left untouched, and the file is not reported
						// or counted.
						if (File.Exists(destinationFilepath) == false)
						{
                            sourceFile.CopyTo(destinationFilepath);
                            ReportCopied(sourceFile.FullName, destinationFilepath);
                        }
						break;
				}
			}
			catch (Exception exception)
			{
				// Any exception from the copy is traced and swallowed. In the wildcard loop the
				// remaining files are still attempted, and the failed file is left out of the
				// outputs.
				WBLogger.TraceInfo(this, "Failed copying file \"{0}\" to \"{1}\".", sourceFile.FullName, destinationFilepath);
			}
		}
		
		protected override ActivityExecutionStatus ExecuteBody(ActivityExecutionContext context)
		{
            // Both providers are declared outside the copy delegate so the later cleanup delegates
            // can reach and dispose them.
            Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                ShareNetUseResourceAuthenticationProvider sourceProvider = null;
                ShareNetUseResourceAuthenticationProvider destinationProvider = null;

                WBLogger.TryCatchMailException(this, delegate()
                {
                    WBLogger.TraceInfo(this, "Copying files started.");
                    WBLogger.TraceInfo(this, "Source \"{0}\".", this.Source);
                    WBLogger.TraceInfo(this, "Destination \"{0}\".", this.Destination);

                    // Resetting the builders and count here keeps each execution from accumulating
                    // results from an earlier run.
                    this.CopiedFileSourcesBuilder = new StringBuilder();
                    this.CopiedFileDestinationsBuilder = new StringBuilder();
                    this.CopiedFileCount = 0;

                    bool authenticate = false;
                    // Credentials take effect only when both the user and the password are
                    // non-empty. The provider gets the full Source value, pattern included.
                    if (this.SourceUser != null && this.SourceUser.Length > 0 && this.SourcePassword != null && this.SourcePassword.Length > 0)
                    {
                        authenticate = true;

                        WBLogger.TraceInfo(this, "Authenticating to source network share.");
                        sourceProvider = new ShareNetUseResourceAuthenticationProvider(Source, SourceUser, SourcePassword);
                    }

                    if (this.DestinationUser != null && this.DestinationUser.Length > 0 && this.DestinationPassword != null && this.DestinationPassword.Length > 0)
                    {
                        authenticate = true;

                        WBLogger.TraceInfo(this, "Authenticating to destination network share.");
                        destinationProvider = new ShareNetUseResourceAuthenticationProvider(Destination, DestinationUser, DestinationPassword);
                    }

                    // This flag only decides whether the credentials-cached trace line is written.
                    if (authenticate)
                    {
                        WBLogger.TraceInfo(this, "Provided credentials cached successfully.");
                    }

                    string sourcePath = this.Source;
                    // Splits at the last backslash: "\\srv\in\*.txt" gives the folder "\\srv\in"
                    // and the pattern "*.txt". A value with no backslash makes Substring(0, -1)
                    // throw.
                    sourcePath = sourcePath.Substring(0, sourcePath.LastIndexOf('\\'));
                    string sourceFilename = this.Source;
                    sourceFilename = sourceFilename.Substring(sourceFilename.LastIndexOf('\\') + 1);
                    string destinationFilepath = this.Destination;
                    // Destination is split the same way, so "\\srv\out\new.txt" gives "\\srv\out"
                    // and "new.txt".
                    destinationFilepath = destinationFilepath.Substring(0, destinationFilepath.LastIndexOf('\\'));
                    string destinationFilename = this.Destination;
                    destinationFilename = destinationFilename.Substring(destinationFilename.LastIndexOf('\\') + 1);

                    DirectoryInfo originalDirectory = new DirectoryInfo(sourcePath);
                    // GetFiles treats the name part as a search pattern, so a plain name matches
                    // that one file or none.
                    FileInfo[] originalFiles = originalDirectory.GetFiles(sourceFilename);
                    FileInfo[] candidateFiles = this.ApplyFilters(originalFiles);
                    // The destination folder is built from the full Destination value, not from
                    // the folder part computed above, so a wildcard copy treats Destination as a folder.
                    DirectoryInfo fileDestination = new DirectoryInfo(this.Destination);

                    // A "*" or "?" in the name part means a pattern. Every filtered match keeps
                    // its own name inside Destination.
                    if (sourceFilename.Contains("*") || sourceFilename.Contains("?"))
                    {
                        foreach (FileInfo candidateFile in candidateFiles)
                        {
                            this.CopyFile(candidateFile, fileDestination, candidateFile.Name);
                        }
                    }
                    else if (candidateFiles.Length == 1)
                    {
                        FileInfo candidateFile = candidateFiles[0];
                        // Keeps the source name when Destination ends in a backslash, or when
                        // Destination names an existing folder. Only otherwise is the last path
                        // segment used as a new file name in the folder before it.
                        if (destinationFilename.Length == 0 || fileDestination.Exists)
                        {
                            this.CopyFile(candidateFile, fileDestination, candidateFile.Name);
                        }
                        else
                        {
                            // Here the copy is written under the new name into the folder part of
                            // Destination, for example "new.txt" in "\\srv\out".
                            this.CopyFile(candidateFile, new DirectoryInfo(destinationFilepath), destinationFilename);
                        }
                    }

                    // With nothing copied, the output lists are set to an empty string, matching
                    // CopiedFileCount of 0.
                    this.CopiedFileSources = this.CopiedFileSourcesBuilder.ToString();
                    this.CopiedFileDestinations = this.CopiedFileDestinationsBuilder.ToString();

                    WBLogger.TraceInfo(this, "Copying files done.");
                });

                // The destination provider is disposed before the source provider. Each disposal
                // runs in its own wrapper, and the reference is cleared afterward.
                WBLogger.TryCatchMailException(this, delegate()
                {
                    if (destinationProvider != null)
                    {
                        WBLogger.TraceInfo(this, "Removing destination credentials from credential cache.");
                        destinationProvider.Dispose();
                        destinationProvider = null;
                    }
                });

                WBLogger.TryCatchMailException(this, delegate()
                {
                    if (sourceProvider != null)
                    {
                        WBLogger.TraceInfo(this, "Removing source credentials from credential cache.");
                        sourceProvider.Dispose();
                        sourceProvider = null;
                    }
                });
            });

            // Closed is returned straight away, even when files failed, because failures surface
            // only through the logger and the missing output entries.
            return ActivityExecutionStatus.Closed;
		}
	}
}
