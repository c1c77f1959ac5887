/*
 * Sends NLog events to the SharePoint trace log through Windows event tracing. Each Write batch
 * registers a trace provider under the local farm's TraceSessionGuid. It then writes an optional
 * rendered header, one trace per event and an optional footer, and finally unregisters. The
 * tracing system calls ControlCallback to enable or disable tracing, which sets or clears a static
 * logger handle. WriteTrace sends nothing while that handle is 0. Product, Image and Source fill
 * the product, executable and category fields of every trace.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.SharePoint.Administration;

using NLog;
using NLog.Targets;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Every instance shares the static handles held in TraceProvider.
    /// </summary>
    class SharePointTarget : TargetWithLayoutHeaderAndFooter
    {
        #region Properties

        private string _Product;
        private WBLogSource _Source;
        private string _Image;

        /// <summary>
        /// Gets or sets the target's product information.
        /// </summary>
        public String Product
        {
            get { return _Product; }
            set { _Product = value; }
        }

        /// <summary>
        /// Gets or sets the target's source information.
        /// </summary>
        public WBLogSource Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        /// <summary>
        /// Gets or sets the target's image information.
        /// </summary>
        public String Image
        {
            get { return _Image; }
            set { _Image = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointTarget"/> class.
        /// </summary>
        public SharePointTarget()
        {
            Product = string.Empty;
            // Source is written to the category field as its enum name, so the default category is
            // "Unknown".
            Source = WBLogSource.Unknown;
            Image = string.Empty;
        }

        #endregion
        #region Write

        /// <summary>
        /// Writes logging event to the log target.
        /// </summary>
        /// <param name="logEvents">Logging events to be written out.</param>
        protected void Write(LogEventInfo[] logEvents)
        {
            if (logEvents != null && logEvents.Length > 0)
            {
                // Registration happens per batch and is undone at the end, so the header, every
                // event and the footer go out under one registration.
                TraceProvider.RegisterTraceProvider();

                // Header and footer are rendered against the first event of the batch and skipped
                // when they render empty. Both go out at Monitorable severity rather than the
                // events' own levels.
                if (Header != null && Header.Render(logEvents[0]).Length > 0)
                {
                    TraceProvider.WriteTrace(
                        0, // not used field 
                        TraceProvider.TraceSeverity.Monitorable,
                        new Guid(), // systemGuid
                        Image, // appFriendlyName
                        Product, // productName
                        Source.ToString(), // categoryName
                        Header.Render(logEvents[0])); // message
                }

                foreach (LogEventInfo logEvent in logEvents)
                {
                    TraceProvider.TraceSeverity traceLevel = LogLevelToTraceSeverity(logEvent.Level);

                    TraceProvider.WriteTrace(
                        0, // not used field 
                        traceLevel,
                        new Guid(), // systemGuid
                        Image, // appFriendlyName
                        Product, // productName
                        Source.ToString(), // categoryName
                        logEvent.FormattedMessage); // message
                }

                if (Footer != null && Footer.Render(logEvents[0]).Length > 0)
                {
                    TraceProvider.WriteTrace(
                        0, // not used field 
                        TraceProvider.TraceSeverity.Monitorable,
                        new Guid(), // systemGuid
                        Image, // appFriendlyName
                        Product, // productName
                        Source.ToString(), // categoryName
                        Footer.Render(logEvents[0])); // message
                }

                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Writes a single logging event to the log target.
        /// </summary>
        /// <param name="logEvent">Logging event to be written out.</param>
        protected override void Write(LogEventInfo logEvent)
        {
            if (logEvent != null)
            {
                // A single event goes through the batch path, so it is also framed by the header
                // and footer.
                Write(new LogEventInfo[] { logEvent });
            }
        }

        #endregion

        #region Support

        /// <summary>
        /// Trace and Debug map to Verbose (100), the least severe on this scale; unknown levels
        /// become Unassigned.
        /// </summary>
        private static TraceProvider.TraceSeverity LogLevelToTraceSeverity(LogLevel level)
        {
            if (level == LogLevel.Trace)
                return TraceProvider.TraceSeverity.Verbose;
            else if (level == LogLevel.Info)
                return TraceProvider.TraceSeverity.Medium;
            else if (level == LogLevel.Warn)
                return TraceProvider.TraceSeverity.High;
            else if (level == LogLevel.Debug)
                return TraceProvider.TraceSeverity.Verbose;
            else if (level == LogLevel.Error)
                return TraceProvider.TraceSeverity.Exception;
            else if (level == LogLevel.Fatal)
                return TraceProvider.TraceSeverity.CriticalEvent;
            else
                return TraceProvider.TraceSeverity.Unassigned;
        }

        #endregion

        #region TraceProvider

        /// <summary>
        /// Wraps the native tracing calls. Its handles are static, so every target in the process
        /// uses the same registration state.
        /// </summary>
        protected static class TraceProvider
        {
            /// <summary>
            /// Logger handle set by ControlCallback; 0 means tracing is off, and WriteTrace then
            /// drops the event.
            /// </summary>
            private static UInt64 hTraceLog;
            /// <summary>
            /// Registration handle filled by RegisterTraceGuids and needed by
            /// UnregisterTraceProvider.
            /// </summary>
            private static UInt64 hTraceReg;

            /// <summary>
            /// Builds one fixed-size record per message. The level byte carries the severity's
            /// numeric value; for example, Medium is 50.
            /// </summary>
            public static void WriteTrace(uint tag, TraceSeverity level, Guid correlationGuid, string exeName, string productName, string categoryName, string message)
            {
                NativeMethods.ULSTrace trace = new NativeMethods.ULSTrace();
                // Both sizes start from the marshalled layouts, which include the full 800-char
                // message field.
                trace.Header.Size =  (ushort)Marshal.SizeOf(typeof(NativeMethods.ULSTrace));
                trace.Header.Flags = NativeMethods.WNODE_FLAG_TRACED_GUID;
                trace.ULSHeader.dwVersion = NativeMethods.TRACE_VERSION_CURRENT;
                trace.ULSHeader.dwFlags = NativeMethods.TraceFlags.TRACE_FLAG_ID_AS_ASCII;
                trace.ULSHeader.Size =  (ushort)Marshal.SizeOf(typeof(NativeMethods.ULSTraceHeader));
                trace.ULSHeader.Id = tag;
                trace.Header.Class.Level = (byte)level;
                // Each of these three strings sits in a 32-char field of the marshalled layout.
                trace.ULSHeader.wzExeName = exeName;
                trace.ULSHeader.wzProduct = productName;
                trace.ULSHeader.wzCategory = categoryName;
                trace.ULSHeader.wzMessage = message;
                trace.ULSHeader.correlationID = correlationGuid;

                // Fixed strings are UTF-16 at 2 bytes per char, so unused message space is cut
                // from both sizes while one char is kept for the terminator. A 99-char message
                // trims (800 − 100) × 2 = 1,400 bytes. Messages of 800 chars or more keep the full
                // size and are cut to fit the field by marshalling.
                if (message.Length < 800)
                {
                    UInt16 shortenLength = (UInt16)((800 - (message.Length + 1)) * 2);
                    trace.Header.Size -= shortenLength;
                    trace.ULSHeader.Size -= shortenLength;
                }

                // Events written before ControlCallback has enabled tracing, or after it has
                // disabled it, are dropped without error.
                if (hTraceLog != 0)
                    NativeMethods.TraceEvent(hTraceLog, ref trace);
            }

            public static unsafe void RegisterTraceProvider()
            {
                // If SPFarm.Local is null, reading TraceSessionGuid throws NullReferenceException.
                SPFarm snFarm = SPFarm.Local;
                Guid snGuid = snFarm.TraceSessionGuid;
                // Only the control GUID is registered: the count is 0 and no GUID array or MOF
                // data is passed. The returned handle is stored in hTraceReg.
                NativeMethods.RegisterTraceGuids(ControlCallback, null, ref snGuid, 0, IntPtr.Zero, null, null, out hTraceReg);
            }

            public static void UnregisterTraceProvider()
            {
                NativeMethods.UnregisterTraceGuids(hTraceReg);
            }

            public static UInt32 TagFromString(string wzTag)
            {
                // Packs the first four chars big-endian into 32 bits, so "abcd" gives 0x61626364.
                // A string with fewer than four chars throws IndexOutOfRangeException.
                return (UInt32)wzTag[0] << 24 | (UInt32)wzTag[1] << 16 | (UInt32)wzTag[2] << 8 | wzTag[3];
            }

            /// <summary>
            /// Called by the tracing system, not by this code. An enable request fetches the logger
            /// handle from Buffer, a disable request clears it, and any other request returns
            /// ERROR_INVALID_PARAMETER. Every request reports no output data by setting the buffer
            /// size to 0.
            /// </summary>
            unsafe static UInt32 ControlCallback(NativeMethods.WMIDPREQUESTCODE RequestCode, IntPtr Context, UInt32* InOutBufferSize, IntPtr Buffer)
            {
                UInt32 nStatus;

                switch (RequestCode)
                {
                    case NativeMethods.WMIDPREQUESTCODE.WMI_ENABLE_EVENTS:
                        hTraceLog = NativeMethods.GetTraceLoggerHandle(Buffer);
                        nStatus = NativeMethods.ERROR_SUCCESS;
                        break;

                    case NativeMethods.WMIDPREQUESTCODE.WMI_DISABLE_EVENTS:
                        hTraceLog = 0;
                        nStatus = NativeMethods.ERROR_SUCCESS;
                        break;

                    default:
                        nStatus = NativeMethods.ERROR_INVALID_PARAMETER;
                        break;
                }

                *InOutBufferSize = 0;
                return nStatus;
            }

            public static TraceSeverity StringToSeverity(string level)
            {
                // Matching is case-insensitive through ToLower. Unknown names give Unassigned, and
                // a null name throws NullReferenceException.
                switch (level.ToLower())
                {
                    case "critical":
                        return TraceSeverity.CriticalEvent;

                    case "warning":
                        return TraceSeverity.WarningEvent;

                    case "information":
                        return TraceSeverity.InformationEvent;

                    case "exception":
                        return TraceSeverity.Exception;

                    case "assert":
                        return TraceSeverity.Assert;

                    case "unexpected":
                        return TraceSeverity.Unexpected;

                    case "monitorable":
                        return TraceSeverity.Monitorable;

                    case "high":
                        return TraceSeverity.High;

                    case "medium":
                        return TraceSeverity.Medium;

                    case "verbose":
                        return TraceSeverity.Verbose;

                    default:
                        return TraceSeverity.Unassigned;
                }
            }

            private static class NativeMethods
            {
                internal const int WNODE_FLAG_TRACED_GUID = 0x00020000;
                internal const int TRACE_VERSION_CURRENT = 1;
                internal const int ERROR_SUCCESS = 0;
                internal const int ERROR_INVALID_PARAMETER = 87;

                [DllImport("advapi32.dll", EntryPoint = "RegisterTraceGuids", CharSet = CharSet.Unicode)]
                internal unsafe static extern UInt32 RegisterTraceGuids([In] EtwProc cbFunc, [In] void* context, [In] ref Guid controlGuid, [In] UInt32 guidCount, IntPtr guidReg, [In] string mofImagePath, [In] string mofResourceName, out UInt64 regHandle);

                [DllImport("advapi32.dll", EntryPoint = "UnregisterTraceGuids", CharSet = CharSet.Unicode)]
                internal static extern UInt32 UnregisterTraceGuids([In] UInt64 regHandle);

                [DllImport("advapi32.dll", EntryPoint = "GetTraceLoggerHandle", CharSet = CharSet.Unicode)]
                internal static extern UInt64 GetTraceLoggerHandle([In] IntPtr Buffer);

                [DllImport("advapi32.dll", EntryPoint = "TraceEvent", SetLastError = true)]
                internal static extern UInt32 TraceEvent([In] UInt64 traceHandle, [In] ref ULSTrace evnt);

                internal enum WMIDPREQUESTCODE
                {
                    WMI_GET_ALL_DATA = 0,
                    WMI_GET_SINGLE_INSTANCE = 1,
                    WMI_SET_SINGLE_INSTANCE = 2,
                    WMI_SET_SINGLE_ITEM = 3,
                    WMI_ENABLE_EVENTS = 4,
                    WMI_DISABLE_EVENTS = 5,
                    WMI_ENABLE_COLLECTION = 6,
                    WMI_DISABLE_COLLECTION = 7,
                    WMI_REGINFO = 8,
                    WMI_EXECUTE_METHOD = 9
                }

                /// <summary>
                /// Sequential layout keeps the declared field order when the struct is marshalled
                /// to the native call.
                /// </summary>
                [StructLayout(LayoutKind.Sequential)]
                internal struct EVENT_TRACE_HEADER
                {
                    public UInt16 Size;
                    public UInt16 FieldTypeFlags;
                    public EVENT_TRACE_HEADER_CLASS Class;
                    public UInt32 ThreadId;
                    public UInt32 ProcessId;
                    public Int64 TimeStamp;
                    public Guid Guid;
                    public UInt32 ClientContext;
                    public UInt32 Flags;
                }

                /// <summary>
                /// The Unicode charset makes the fixed string fields UTF-16, which the
                /// 2-bytes-per-char trimming in WriteTrace relies on.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
                internal struct ULSTraceHeader
                {
                    public UInt16 Size;
                    public UInt32 dwVersion;
                    public UInt32 Id;
                    public Guid correlationID;
                    public TraceFlags dwFlags;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                    public string wzExeName;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                    public string wzProduct;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                    public string wzCategory;
                    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 800)]
                    public string wzMessage;
                }

                /// <summary>
                /// Level receives the TraceSeverity value as one byte.
                /// </summary>
                internal struct EVENT_TRACE_HEADER_CLASS
                {
                    public byte Type;
                    public byte Level;
                    public UInt16 Version;
                }

                internal enum TraceFlags
                {
                    TRACE_FLAG_START = 0x00000001,
                    TRACE_FLAG_END = 0x00000002,
                    TRACE_FLAG_MIDDLE = 0x00000003,
                    TRACE_FLAG_ID_AS_ASCII = 0x00000004
                }

                /// <summary>
                /// The native call sees Header immediately followed by ULSHeader; TraceEvent
                /// receives the whole struct by reference.
                /// </summary>
                internal struct ULSTrace
                {
                    public EVENT_TRACE_HEADER Header;
                    public ULSTraceHeader ULSHeader;
                }

                internal unsafe delegate UInt32 EtwProc(WMIDPREQUESTCODE requestCode, IntPtr requestContext, UInt32* bufferSize, IntPtr buffer);
            }

            /// <summary>
            /// These values go into the header's Level byte, and every one of them fits in a byte.
            /// </summary>
            public enum TraceSeverity
            {
                Unassigned = 0,
                CriticalEvent = 1,
                WarningEvent = 2,
                InformationEvent = 3,
                Exception = 4,
                Assert = 7,
                Unexpected = 10,
                Monitorable = 15,
                High = 20,
                Medium = 50,
                Verbose = 100
            }
        }

        #endregion
    }
}
