/*
 * Filters an array of FileInfo down to the files whose size and timestamps fall inside optional
 * bounds, which are held in workflow-bindable dependency properties. Derived activities pass the
 * files they have gathered to ApplyFilters and work on the array it returns. Each bound is
 * inactive at its sentinel value. For the two sizes the sentinel is 0, for the upper times it is
 * DateTime.MaxValue, and for the lower times it is DateTime.MinValue. A file is kept only if it
 * passes every active bound, and a file whose properties cannot be read is dropped and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Sysabex.WorkBox.Common;
using Microsoft.SharePoint.WorkflowActions;
using Microsoft.SharePoint.Workflow;

using System.IO;
 
namespace Sysabex.WorkBox.Activities
{
    public class WBFileActivityBase : WBActivityBase
    {

        /// <summary>
        /// Upper size bound in megabytes, meaning bytes divided by 1,048,576. A value of 0 turns it
        /// off, and because the test is strictly greater-than, a file exactly at the bound passes.
        /// </summary>
        public static DependencyProperty UpperLengthProperty = DependencyProperty.Register("UpperLength", typeof(double), typeof(WBFileActivityBase));
        [ValidationOption(ValidationOption.Optional)]
        public double UpperLength
        {
            get { return (double)GetValue(UpperLengthProperty); }
            set { SetValue(UpperLengthProperty, value); }
        }

        /// <summary>
        /// Lower size bound in megabytes, with 0 turning it off. Example: a 524,288-byte file is
        /// 0.5, so with BottomLength 1 that file is dropped.
        /// </summary>
        public static DependencyProperty BottomLengthProperty = DependencyProperty.Register("BottomLength", typeof(double), typeof(WBFileActivityBase));
        [ValidationOption(ValidationOption.Optional)]
        public double BottomLength
        {
            get { return (double)GetValue(BottomLengthProperty); }
            set { SetValue(BottomLengthProperty, value); }
        }

        /// <summary>
        /// The DateTime.MaxValue default in the metadata leaves an unset upper write-time bound
        /// inactive, which matches the sentinel that ApplyFilters checks.
        /// </summary>
        public static DependencyProperty UpperLastWriteTimeUtcProperty = DependencyProperty.Register("UpperLastWriteTimeUtc", typeof(DateTime), typeof(WBFileActivityBase), new PropertyMetadata(DateTime.MaxValue));
        [ValidationOption(ValidationOption.Optional)]
        public DateTime UpperLastWriteTimeUtc
        {
            get { return (DateTime)GetValue(UpperLastWriteTimeUtcProperty); }
            set { SetValue(UpperLastWriteTimeUtcProperty, value); }
        }

        /// <summary>
        /// No metadata default is given here, and ApplyFilters treats DateTime.MinValue as no lower
        /// bound. The value is compared against LastWriteTimeUtc, so it should be given in UTC.
        /// </summary>
        public static DependencyProperty BottomLastWriteTimeUtcProperty = DependencyProperty.Register("BottomLastWriteTimeUtc", typeof(DateTime), typeof(WBFileActivityBase));
        [ValidationOption(ValidationOption.Optional)]
        public DateTime BottomLastWriteTimeUtc
        {
            get { return (DateTime)GetValue(BottomLastWriteTimeUtcProperty); }
            set { SetValue(BottomLastWriteTimeUtcProperty, value); }
        }

        /// <summary>
        /// As with the write time, the DateTime.MaxValue default keeps this upper creation-time
        /// bound off until it is set.
        /// </summary>
        public static DependencyProperty UpperCreationTimeUtcProperty = DependencyProperty.Register("UpperCreationTimeUtc", typeof(DateTime), typeof(WBFileActivityBase), new PropertyMetadata(DateTime.MaxValue));
        [ValidationOption(ValidationOption.Optional)]
        public DateTime UpperCreationTimeUtc
        {
            get { return (DateTime)GetValue(UpperCreationTimeUtcProperty); }
            set { SetValue(UpperCreationTimeUtcProperty, value); }
        }

        /// <summary>
        /// Compared against CreationTimeUtc, and DateTime.MinValue disables it.
        /// </summary>
        public static DependencyProperty BottomCreationTimeUtcProperty = DependencyProperty.Register("BottomCreationTimeUtc", typeof(DateTime), typeof(WBFileActivityBase));
        [ValidationOption(ValidationOption.Optional)]
        public DateTime BottomCreationTimeUtc
        {
            get { return (DateTime)GetValue(BottomCreationTimeUtcProperty); }
            set { SetValue(BottomCreationTimeUtcProperty, value); }
        }

        /// <summary>
        /// The DateTime.MaxValue default disables this bound, which is compared against
        /// LastAccessTimeUtc.
        /// </summary>
        public static DependencyProperty UpperLastAccessTimeUtcProperty = DependencyProperty.Register("UpperLastAccessTimeUtc", typeof(DateTime), typeof(WBFileActivityBase), new PropertyMetadata(DateTime.MaxValue));
        [ValidationOption(ValidationOption.Optional)]
        public DateTime UpperLastAccessTimeUtc
        {
            get { return (DateTime)GetValue(UpperLastAccessTimeUtcProperty); }
            set { SetValue(UpperLastAccessTimeUtcProperty, value); }
        }

        public static DependencyProperty BottomLastAccessTimeUtcProperty = DependencyProperty.Register("BottomLastAccessTimeUtc", typeof(DateTime), typeof(WBFileActivityBase));
        [ValidationOption(ValidationOption.Optional)]
        public DateTime BottomLastAccessTimeUtc
        {
            get { return (DateTime)GetValue(BottomLastAccessTimeUtcProperty); }
            set { SetValue(BottomLastAccessTimeUtcProperty, value); }
        }

        public WBFileActivityBase()
            : base()
        {

        }

        /// <summary>
        /// Returns a new array that keeps input order and holds only the files passing every active
        /// bound; the input array itself is not changed. Each failed bound uses continue to skip
        /// the file at once, so Add is reached only when every check passes.
        /// </summary>
        protected FileInfo[] ApplyFilters(FileInfo[] files)
        {
            List<FileInfo> flist = new List<FileInfo>();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                try
                {
                    // These are per-file switches for the four filter groups. Only the
                    // creation-time and access-time groups are ever turned off, in the step just
                    // below.
                    bool flengthf = true;
                    bool fdatef = true;
                    bool fcreationtimef = true;
                    bool flastaccesstimef = true;

                    if (file.FullName.StartsWith("ftp://"))
                    {
                        fcreationtimef = false;
                        flastaccesstimef = false;
                    }

                    if (flengthf)
                    {
                        // Example: a 3,145,728-byte file is 3.0 MB, so with UpperLength 2 it is
                        // skipped and with UpperLength 3 it stays.
                        if (this.UpperLength != 0)
                            if (file.Length / 1048576d > this.UpperLength)
                                continue;

                        if (this.BottomLength != 0)
                            if (file.Length / 1048576d < this.BottomLength)
                                continue;
                    }

                    if (fdatef)
                    {
                        // Time bounds are strict on both sides, so a file whose time equals a
                        // bound is kept.
                        if (this.UpperLastWriteTimeUtc != DateTime.MaxValue)
                            if (file.LastWriteTimeUtc > this.UpperLastWriteTimeUtc)
                                continue;

                        if (this.BottomLastWriteTimeUtc != DateTime.MinValue)
                            if (file.LastWriteTimeUtc < this.BottomLastWriteTimeUtc)
                                continue;
                    }

                    if (fcreationtimef)
                    {
                        if (this.UpperCreationTimeUtc != DateTime.MaxValue)
                            if (file.CreationTimeUtc > this.UpperCreationTimeUtc)
                                continue;

                        if (this.BottomCreationTimeUtc != DateTime.MinValue)
                            if (file.CreationTimeUtc < this.BottomCreationTimeUtc)
                                continue;
                    }

                    if (flastaccesstimef)
                    {
                        if (this.UpperLastAccessTimeUtc != DateTime.MaxValue) 
                            if (file.LastAccessTimeUtc > this.UpperLastAccessTimeUtc)
                                continue;

                        if (this.BottomLastAccessTimeUtc != DateTime.MinValue)
                            if (file.LastAccessTimeUtc < this.BottomLastAccessTimeUtc)
                                continue;
                    }

                    flist.Add(file);
                }
                catch
                {
                    // An exception while reading a file's length or times drops only that file.
                    // The log records its index in the input array, not its name, and the loop
                    // goes on with the next file.
                    WBLogger.TraceInfo(this, "Failed processing file {0}.", i);
                }
            }
            return flist.ToArray();
        }

    }
}
