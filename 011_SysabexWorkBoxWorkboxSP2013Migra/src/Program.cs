/*
 * Records this SharePoint farm's identifiers into a text data file in the working directory for a
 * later migration step, while logging progress to the console and a timestamped trace file. The
 * steps run in order: first the logger is set up, then the farm ID, then the Central
 * Administration URL and ID, then each content web application's URL and ID. The logging helpers
 * use the trace listener that InitializeLogger registers on the shared Trace.
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Diagnostics;
using System.IO;

namespace Sysabex.WorkBox.WorkboxSP2013Migrator
{
    class Program
    {
        static string logPath;
        static TraceListener logListener;

        /// <summary>
        /// Data file layout: line one is "DP_DB_" plus the farm ID, then one "URL ID" line for
        /// Central Administration and one for each web application.
        /// </summary>
        static void Main(string[] args)
        {
            InitializeLogger("Workbox2013MigrationLog_SourceLog.txt");

            try
            {
                Log("Creating data file - Workbox2013Migration.txt");
                StreamWriter sw = File.CreateText("WorkboxSP2013Migration.txt");

                try
                {
                    Log("Obtaining farm ID...");
                    string lid = SPFarm.Local.Id.ToString();

                    Log("Writing farm ID: " + lid);
                    sw.WriteLine("DP_DB_" + lid);
                }
                catch (Exception ex)
                {
                    LogException("Exception occured when obtaining and saving Farm ID.", ex);
                    // A failure here returns at once, skipping the remaining writes, the Close
                    // call and the exit prompt.
                    return;
                }

                try
                {
                    Log("Obtaining Cetral Administration URL and ID...");
                    var ca = SPAdministrationWebApplication.Local;
                    string caUrl = ca.GetResponseUri(SPUrlZone.Default).AbsoluteUri.ToString();
                    string caId = ca.Id.ToString();

                    Log(string.Format("Writing Central Administration URL: {0} and ID: {1}.", caUrl, caId));
                    sw.WriteLine(caUrl + " " + caId);
                }
                catch (Exception ex)
                {
                    // Unlike the farm ID step, a failure here is only logged and the web
                    // application lines are still written.
                    LogException("Exception occured when obtaining and saving Central Administration ID.", ex);
                }


                Log("Obtaining Web Applications IDs and URLs...");
                var webApps = SPWebService.ContentService.WebApplications;
                foreach(SPWebApplication webApp in webApps)
                {
                    // Each web application is handled on its own, so one failure drops only that
                    // line and the loop goes on.
                    try
                    {
                        string wurl = webApp.GetResponseUri(SPUrlZone.Default).AbsoluteUri.ToString();
                        string wid = webApp.Id.ToString();

                        Log(string.Format("Writing Web Application URL: {0} and ID: {1}.", wurl, wid));
                        sw.WriteLine(wurl + " " + wid);
                    }
                    catch (Exception ex)
                    {
                        LogException("Exception occured when obtaining Web Application ID.", ex);
                    }
                }

                Log("Closing data file.");
                // Closing flushes the buffered lines; until then the file on disk may be
                // incomplete.
                sw.Close();
            }
            catch(Exception ex)
            {
                LogException("Unknown exception has occured.", ex);
            }

            Console.WriteLine();
            Console.WriteLine("Saving data is now finished. Created file 'WorkboxSP2013Migration.txt' will be used in further step of migration.");
            Console.WriteLine("Press any key to exit.");
            Console.ReadKey();
        }


        private static void InitializeLogger(string logName)
        {
            try
            {
                // The log goes under LocalApplicationData\Temp and uses the current date and time,
                // so each run gets its own file.
                string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string date = DateTime.Now.ToString();

                // Path separators and colons in the culture-formatted date are replaced with '-'
                // so the text can be part of a file name.
                date = date.Replace(':', '-');
                date = date.Replace('/', '-');
                date = date.Replace('\\', '-');


                // Splits on '.', so "Workbox2013MigrationLog_SourceLog.txt" gives
                // "Workbox2013MigrationLog_SourceLog" and "txt"; a name with no dot throws and is
                // swallowed below, leaving no file listener.
                string logNameNoExtension = logName.Split('.')[0];
                string logExtension = logName.Split('.')[1];

                logPath = string.Format("{0}\\Temp\\{1}_{2}.{3}", appDataFolderPath, logNameNoExtension, date, logExtension);
                logListener = new TextWriterTraceListener(logPath);

                Console.WriteLine("Log file path: " + logPath);
                Console.WriteLine();

                Trace.Listeners.Add(logListener);
                // AutoFlush pushes each trace line to disk as it is written.
                Trace.AutoFlush = true;
                Trace.IndentSize = 2;
                Trace.WriteLine(string.Format("Trance initialized on {0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()));
                Trace.WriteLine(string.Empty);
            }
            catch (Exception) { }
        }

        static void Log(string message)
        {
            try
            {
                // Only the trace file gets the time-of-day prefix; the console shows the bare
                // message followed by a blank line.
                string timestamp = string.Format("{0}: {1}", DateTime.Now.TimeOfDay.ToString(), message);
                Trace.WriteLine(timestamp);
                Console.WriteLine(message);
                Console.WriteLine();
            }
            catch (Exception) { }
        }   

        static void LogException(string message, Exception ex)
        {
            try
            {
                // The console shows only a generic notice, while the message, exception text and
                // stack trace go to the trace log.
                Console.WriteLine("Exception occured, check log file for more information.");
                Console.WriteLine();
                Trace.WriteLine(message + " " + ex.Message + " " + ex.StackTrace);
            }
            catch (Exception) { }
        }
    }
}
