/*
 * Writes log lines to System.Diagnostics.Trace under the category SCP. Each public method picks a
 * level and passes its message, with or without an exception, to Write. Every line carries the
 * level, the logger's name and the formatted message. The name is fixed at construction, so one
 * instance serves one source.
 */
using System;
using System.Diagnostics;

namespace Sysabex.SharePointColumnProtectorPro.Common
{
    /// <summary>
    /// A named log of the column protector: each line goes to the trace with its SCPLogLevel and
    /// the logger's name; an exception's text follows its message.
    /// </summary>
    public class SCPLogger
    {
        private readonly string name;

        public SCPLogger(string name)
        {
            this.name = name;
        }

        public void Unexpected(string message, params object[] args)
        {
            Write(SCPLogLevel.Unexpected, message, null, args);
        }

        public void Unexpected(string message, Exception exception, params object[] args)
        {
            Write(SCPLogLevel.Unexpected, message, exception, args);
        }

        public void High(string message, params object[] args)
        {
            Write(SCPLogLevel.High, message, null, args);
        }

        public void High(string message, Exception exception, params object[] args)
        {
            Write(SCPLogLevel.High, message, exception, args);
        }

        public void Medium(string message, params object[] args)
        {
            Write(SCPLogLevel.Medium, message, null, args);
        }

        public void Medium(string message, Exception exception, params object[] args)
        {
            Write(SCPLogLevel.Medium, message, exception, args);
        }

        public void Verbose(string message, params object[] args)
        {
            Write(SCPLogLevel.Verbose, message, null, args);
        }

        public void Verbose(string message, Exception exception, params object[] args)
        {
            Write(SCPLogLevel.Verbose, message, exception, args);
        }

        private void Write(SCPLogLevel level, string message, Exception exception, object[] args)
        {
            // Formats only when arguments are given, so a message with literal braces and no
            // arguments is written as it is instead of failing in string.Format; Medium("Read {0}
            // items", 3) on a logger named "Sync" writes "Medium Sync: Read 3 items".
            string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            if (exception != null)
            {
                text += " " + exception;
            }
            Trace.WriteLine(string.Format("{0} {1}: {2}", level, name, text), "SCP");
        }
    }
}
