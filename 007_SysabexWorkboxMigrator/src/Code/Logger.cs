/*
 * Writes the run's log through System.Diagnostics.Trace into a text file whose name carries a
 * timestamp. Initialize builds the path, adds a text-writer listener and turns on auto-flush, so
 * each line reaches the file as soon as it is written. AddLog writes one line per entry, prefixed
 * with the time of day and the log type. Close flushes and closes the Trace listeners.
 */
using System.Diagnostics;
using System.IO;

namespace Sysabex.Workbox.Migrator.Code
{
    public static class Logger
    {
        #region Fields

        private static string LogPath;
        private static StreamWriter LogFile;
        private static TraceListener LogListener;

        #endregion

        #region Public methods

        public static void Initialize(string path)
        {
            try
            {
                string LogFileName;
                string LogFileExtension;

                string myDocs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                // DateTime.Now.ToString() follows the current culture, so the colons and slashes
                // it may contain are turned into hyphens below to make the stamp usable in a file
                // name.
                var now = System.DateTime.Now.ToString();
                now = now.Replace(':', '-');
                now = now.Replace('/', '-');
                now = now.Replace('\\', '-');
                // The given name is split on dots, so "MigrationLog.txt" yields "MigrationLog" and
                // "txt". A name without a dot throws at the next line and ends in the warning box
                // below.
                LogFileName = path.Split('.')[0];
                LogFileExtension = path.Split('.')[1];
                // The file is created as <LocalApplicationData>\Temp\<name>_<stamp>.<extension>.
                LogPath = string.Format(@"{0}\Temp\{1}_{2}.{3}", myDocs, LogFileName, now, LogFileExtension);
                LogListener = new TextWriterTraceListener(LogPath);
                Trace.Listeners.Add(LogListener);
                // With AutoFlush on, lines already written stay in the file even if the process is
                // ended abruptly, as MainForm_FormClosed does with Environment.Exit.
                Trace.AutoFlush = true;
                Trace.IndentSize = 2;
                Trace.WriteLine(string.Format("Trance initialized on {0} {1}", System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToLongTimeString()));
                Trace.WriteLine(string.Empty);
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Cannot initialize Logger. Migrator will not start.", "Logger error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        public static void Close()
        {
            Trace.Flush();
            Trace.Close();
        }

        public static void AddLog(LogType logType, string logMessage, System.Exception exception)
        {
            // exception must not be null, because its Message and StackTrace are read here,
            // outside the try in the other overload.
            AddLog(logType, string.Format("{0}, Exception message: {1}, Exception stack trace: {2}", logMessage, exception.Message, exception.StackTrace));
        }

        public static void AddLog(LogType logType, string logMessage)
        {
            try
            {
                Trace.WriteLine(string.Format("{0}: {1}: {2}", System.DateTime.Now.TimeOfDay.ToString(), logType.ToString(), logMessage));
            }
            catch (System.Exception e)
            {
                // A failure while formatting or writing is reported through Trace itself, so
                // logging never throws to its caller.
                Trace.WriteLine("LOGGER EXCEPTION " + e.Message + " " + e.StackTrace);
            }
        }

        #endregion
    }
}
