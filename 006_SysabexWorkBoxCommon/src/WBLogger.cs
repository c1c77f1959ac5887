/*
 * Builds and caches one NLog Logger per logged class, for mail or for SharePoint tracing. Each
 * logger is configured from a WBMailLoggerAttribute or WBSharePointLoggerAttribute placed on that
 * class. TryCatchFinallyMailException and MailError find the workflow context through the sender's
 * "__Context" dependency property and send the message to the mail logger. When
 * WBGlobals.TraceMailedExceptions is set, they also write it line by line to the SharePoint
 * logger. A class without the matching attribute gets no logger, and the calls log nothing for it.
 * Because loggers are cached on first use, the WBGlobals switches and recipient override only take
 * effect when a type's logger is first built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Text;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Loggery WorkBoxa
    /// </summary>
    public static class WBLogger
    {
        #region Słownik loggerów

        /// <summary>
        /// Keyed by the logged class; an entry keeps whatever target was chosen when it was first
        /// created.
        /// </summary>
        private static Dictionary<Type, Logger> MailLoggers { get; set; }
        private static Dictionary<Type, Logger> SharePointLoggers { get; set; }

        #endregion

        #region Konstruktor
        /// <summary>
        /// Plain static dictionaries; GetLogger locks one while it looks a type up or adds it.
        /// </summary>
        static WBLogger()
        {
            MailLoggers = new Dictionary<Type, Logger>();
            SharePointLoggers = new Dictionary<Type, Logger>();
        }
        #endregion

        #region Funkcje factory na typy loggerów

        /// <summary>
        /// Used when a switch is off: the type still gets a cached logger, but its output is
        /// discarded.
        /// </summary>
        private static NullTarget CreateNullTarget(Attribute a, WorkflowContext c)
        {
            return new NullTarget();
        }

        /// <summary>
        /// Needs a non-null context, since the SMTP server and sender address come from the site's
        /// web application. The recipient is ExceptionRecipientOverride when it is set, otherwise
        /// the attribute's Author.
        /// </summary>
        private static MailTarget CreateMailTarget(Attribute a, WorkflowContext c)
        {
            if (a is WBMailLoggerAttribute)
            {
                MailTarget mt = new MailTarget();
                mt.Layout = "${longdate}|${logger}|${level}|${message}";
                SPSite s = c.Site;
                SPWebApplication app = s.WebApplication;
                string smtpServer = app.OutboundMailServiceInstance.Server.Address;
                mt.SmtpServer = smtpServer;
                mt.SmtpPort = WBGlobals.MailLoggerSmtpPort;
                mt.From = app.OutboundMailSenderAddress;
                mt.Subject = "WorkBox Error, Source=" + (a as WBMailLoggerAttribute).Source.ToString();
                string exRec = WBGlobals.ExceptionRecipientOverride;
                if (!string.IsNullOrEmpty(exRec))
                {
                    mt.To = exRec;
                }
                else
                {
                    mt.To = (a as WBMailLoggerAttribute).Author;
                }

                return mt;
            }
            else
            {
                // Both callers are in this class and pair this factory with WBMailLoggerAttribute,
                // so this branch is reached only by a mismatched pairing.
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// The context argument is unused; GetSharePoinLogger passes null for it.
        /// </summary>
        private static SharePointTarget CreateSharePointTarget(Attribute a, WorkflowContext c)
        {
            if (a is WBSharePointLoggerAttribute)
            {
                SharePointTarget spt = new SharePointTarget();
                spt.Layout = "${longdate}|${logger}|${level}|${message}";
                spt.Product = (a as WBSharePointLoggerAttribute).Product;
                spt.Source = (a as WBSharePointLoggerAttribute).Source;
                spt.Image = (a as WBSharePointLoggerAttribute).Image;
                return spt;
            }
            else
            {
                throw new ArgumentException();
            }

        }

        #endregion

        #region Generyczna funkcja pobrania loggera

        /// <summary>
        /// Only a type with exactly one attribute of type attributeType gets a logger; with none it
        /// returns null, and callers then log nothing.
        /// </summary>
        private static Logger GetLogger(Type loggedType, Dictionary<Type, Logger> loggers, Type attributeType, CreateTarget createTarget, WorkflowContext context)
        {
            // With inherit false, an attribute on a base class is ignored, so each logged class
            // needs its own.
            object[] attrs = loggedType.GetCustomAttributes(attributeType, false);
            if (attrs.Length == 1)
            {
                // Locking the dictionary makes concurrent first calls for one type build a single
                // logger.
                lock (loggers)
                {
                if (!loggers.ContainsKey(loggedType))
                {
                    Attribute at = (Attribute)attrs[0];

                    Target target = createTarget(at, context);

                    // Each type gets its own factory and configuration, so targets never mix
                    // between types.
                    LogFactory f = new LogFactory();

                    LoggingConfiguration cfg = new LoggingConfiguration();

                    cfg.AddTarget(target.GetType().Name, target);

                    // Both attribute classes expose MinimalLevel; its enum name is mapped to an
                    // NLog name. For example, TraceUnhandledException becomes "Error", so Trace,
                    // Debug and Info calls are dropped by the rule below.
                    string levelMailStr = at.GetType().GetProperty("MinimalLevel").GetValue(at, null).ToString();

                    LogLevel ll = LogLevel.FromString(NLogLevelName(levelMailStr));

                    // The rule sends every message at level ll or above to this type's single
                    // target.
                    cfg.LoggingRules.Add(new LoggingRule("*", ll, target));

                    f.Configuration = cfg;

                    Logger l = f.GetLogger("*");

                    loggers.Add(loggedType, l);
                }
                return loggers[loggedType];
                }

            }
            return null;
        }

        /// <summary>
        /// The NLog level that a WorkBox level stands for; NLog's own names pass unchanged.
        /// </summary>
        private static string NLogLevelName(string level)
        {
            switch (level)
            {
                case "Exception":
                case "TraceUnhandledException":
                    return "Error";
                case "FatalUnhandledException":
                    return "Fatal";
                case "Information":
                case "General":
                case "Info_Progress":
                case "Medium":
                    return "Info";
                case "Debugging":
                    return "Debug";
                case "Verbose":
                case "Detail":
                    return "Trace";
                // Names NLog does not know are passed on unchanged and left for
                // LogLevel.FromString to reject.
                default:
                    return level;
            }
        }

        #endregion

        #region Funkcje udostępniające loggery

        /// <summary>
        /// Zwraca MailLogger dla podanego typu
        /// </summary>
        /// <param name="loggedType">Typ, dla którego obiekt Logger jest dziedziczony</param>
        /// <returns>MailLogger dla klasy podanej jako parametr</returns>
        public static Logger GetMailLogger(Type loggedType, WorkflowContext c)
        {

            CreateTarget f;
            // Checked on every call, but it only matters on the first call per type, before the
            // logger is cached.
            if (WBGlobals.MailExceptions)
            {
                f = new CreateTarget(CreateMailTarget);
            }
            else
            {
                f = new CreateTarget(CreateNullTarget);
            }

            Logger logger = GetLogger(loggedType, MailLoggers, typeof(WBMailLoggerAttribute), f, c);
            return logger;
        }

        /// <summary>
        /// Zwraca logger SharePoint dla podanego typu
        /// </summary>
        /// <param name="loggedType">Typ, dla którego obiekt Logger jest dziedziczony</param>
        /// <returns>Logger SharePoint dla klasy podanej jako parametr</returns>
        public static Logger GetSharePoinLogger(Type loggedType)
        {
            // No workflow context is passed because the SharePoint target takes all its settings
            // from the attribute.
            CreateTarget f;
            if (WBGlobals.TraceToSharePointLogs)
            {
                f = new CreateTarget(CreateSharePointTarget);
            }
            else
            {
                f = new CreateTarget(CreateNullTarget);
            }
            Logger logger = GetLogger(loggedType, SharePointLoggers, typeof(WBSharePointLoggerAttribute), f, null);
            return logger;
        }
        #endregion

        #region Helpery do zarządzania wysyłaniem informacji do mailLog i SharePointLog (SPTrace)

        /// <summary>
        /// Runs tryCode and returns true if it finishes, false after reporting an exception.
        /// finallyCode runs in both cases, and an exception it throws propagates, as does any
        /// failure inside the reporting itself.
        /// </summary>
        public static bool TryCatchFinallyMailException(DependencyObject sender, CodeToRun tryCode, CodeToRun finallyCode)
        {
            // Captured before the try and skipping this method's own frame, so the report shows
            // how the caller got here, alongside the exception's own trace.
            string stackTrace = new System.Diagnostics.StackTrace(1).ToString();

            try
            {
                tryCode();
                return true;
            }
            catch (Exception ex)
            {
                StringBuilder logMessageBuilder = new StringBuilder();
                logMessageBuilder.AppendLine(ex.ToString());
                logMessageBuilder.AppendLine(stackTrace);
                // A sender implementing WBISnapshotable also contributes its permanent state and
                // every snapshot, each after a blank line.
                if (sender is WBISnapshotable)
                {
                    WBISnapshotable snapshotSender = sender as WBISnapshotable;
                    logMessageBuilder.AppendLine();
                    logMessageBuilder.AppendLine(snapshotSender.PermanentState);
                    foreach (string s in snapshotSender.Snapshots)
                    {
                        logMessageBuilder.AppendLine();
                        logMessageBuilder.AppendLine(s);
                    }
                }

                Type loggedType = sender.GetType();

                // Mailing stays on unless the setting equals "false" in any letter case: "False"
                // turns it off, while "0" or an absent key keeps it on.
                string sendFatalEx = System.Configuration.ConfigurationManager.AppSettings[WBGlobals.SendFatalExceptionsToSysabexKey];
                bool sendFatalExceptionsToSysabex = true;
                if (!string.IsNullOrEmpty(sendFatalEx))
                {
                    if (sendFatalEx.ToLower() == false.ToString().ToLower())
                    {
                        sendFatalExceptionsToSysabex = false;
                    }
                }

                if (sendFatalExceptionsToSysabex)
                {
                    Type t = sender.GetType();
                    
                    // The workflow context is read from the sender's "__Context" dependency
                    // property and supplies the site for the mail target.
                    DependencyProperty p = DependencyProperty.FromName("__Context", t);

                    WorkflowContext wc = (WorkflowContext)sender.GetValue(p);
                    Logger logger = GetMailLogger(loggedType, wc);
                    if (logger != null)
                    {
                        logger.Error(logMessageBuilder);
                    }
                }

                if (WBGlobals.TraceMailedExceptions)
                {
                    // SharePoint tracing is independent of the mail decision, so it also happens
                    // when mailing is switched off.
                    ProcessError(sender, logMessageBuilder.ToString());
                }

                return false;
            }
            finally
            {
                if (finallyCode != null)
                {
                    finallyCode();
                }
            }
        }

        public static bool TryCatchMailException(DependencyObject sender, CodeToRun tryCode)
        {
            return TryCatchFinallyMailException(sender, tryCode, null);
        }

        /// <summary>
        /// Unlike TryCatchFinallyMailException, this does not consult the app setting. It always
        /// goes through GetMailLogger, whose target is still a null target when
        /// WBGlobals.MailExceptions is false.
        /// </summary>
        public static void MailError(DependencyObject sender, string s)
        {
            Type loggedType = sender.GetType();
            DependencyProperty p = DependencyProperty.FromName("__Context", loggedType);

            WorkflowContext wc = (WorkflowContext)sender.GetValue(p);

            Logger logger = GetMailLogger(loggedType, wc);

            // A single DisplayNameAttribute prefixes the text: DisplayName "Send mail" with s
            // "timeout" gives "Send mail: timeout".
            object[] attrs = sender.GetType().GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false);
            string e = null;
            if (attrs.Length == 1)
            {
                string displayName = (attrs[0] as System.ComponentModel.DisplayNameAttribute).DisplayName;
                e = displayName + ": " + s;
            }
            else
            {
                e = s;
            }
            if (logger != null)
            {
                logger.Error(e);
            }

            if (WBGlobals.TraceMailedExceptions)
            {
                ProcessError(sender, e);
            }
        }

        public static void MailError(DependencyObject sender, string format, params object[] args)
        {
            // The text goes through string.Format, so braces in format must be balanced or
            // escaped.
            string error = string.Format(format, args);
            MailError(sender, error);
        }

        /// <summary>
        /// Writes at Trace level, so the message only gets through when the attribute's
        /// MinimalLevel maps to Trace, that is Verbose, Detail or Trace.
        /// </summary>
        public static void TraceInfo(object sender, string s)
        {
            Type loggedType = sender.GetType();

            Logger logger = GetSharePoinLogger(loggedType);
            if (logger == null)
            {
                return;
            }

            object[] attrs = sender.GetType().GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false);
            if (attrs.Length == 1)
            {
                string displayName = (attrs[0] as System.ComponentModel.DisplayNameAttribute).DisplayName;
                string e = displayName + ": " + s;
                logger.Trace(e);
            }
            else
            {
                logger.Trace(s);
            }
        }

        public static void TraceInfo(object sender, string format, params object[] args)
        {
            string error = string.Format(format, args);
            TraceInfo(sender, error);
        }

        private static void ProcessError(object sender, string error)
        {
            Type loggedType = sender.GetType();
            // The builder's AppendLine uses Environment.NewLine, so splitting on it yields one log
            // entry per line, including empty ones.
            string[] errorRows = error.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Logger logger = GetSharePoinLogger(loggedType);
            if (logger == null)
            {
                return;
            }
            foreach (string errorRow in errorRows)
            {
                logger.Error(errorRow);
            }
        }

        #endregion
    }
}
