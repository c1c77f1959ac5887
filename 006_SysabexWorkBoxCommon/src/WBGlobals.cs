/*
 * Process-wide settings read by WBLogger, WBEncoding and others: logging switches, a mail
 * recipient override, the SMTP port, replacement strings for carriage return and backslash, and an
 * app-settings key name. Apart from Version, all of them are mutable statics.
 */
namespace Sysabex.WorkBox.Common
{
    public static class WBGlobals
    {
        public const string Version = "1.0.0.10";

        public static bool MailExceptions = true;
        public static string ExceptionRecipientOverride = null;

        public static bool TraceToSharePointLogs = true;
        public static int MailLoggerSmtpPort = 25;

        public static bool TraceMailedExceptions = true;

        public static string HtmlEnterChar = "&#xD;";

        public static string HtmlBackslashChar = "\\\\";

        public static string SendFatalExceptionsToSysabexKey = "SendFatalExceptionsToSysabex";
    }
}
