using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Reflection;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// Excluded from symbol renaming, so this class keeps its name in the compiled assembly.
    /// </summary>
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    internal static class LicenseJobTimerControler
    {
        /// <summary>
        /// Job lookup goes by this name alone, so Install, Uninstall, Block and Unblock all depend
        /// on it staying the same.
        /// </summary>
        private const string jobName = "DPLicenseJobTimer";
        /// <summary>
        /// Installs job.
        /// </summary>
        /// <param name="webApplication">Defines the sharepoint web application in which the work will run.</param>
        public static void Install(SPWebApplication webApplication)
        {
            // Any existing job of the same name is deleted first, so the web application never
            // holds two copies and the schedule below always takes effect.
            if (IsInstalled(webApplication))
            {
                Uninstall(webApplication);
            }
            // Passing null as the server leaves server choice to SharePoint, and Job lock type
            // means one run across the farm rather than one per server.
            LicenseJobTimer lic = new LicenseJobTimer(jobName, webApplication, null, SPJobLockType.Job);
            SPSchedule jobSchedule = GetStandardDailySchedule();
            lic.Schedule = jobSchedule;
            lic.Title = "DP License Job Timer";
            lic.Update();
        }

        /// <summary>
        /// Uninstalls job.
        /// </summary>
        /// <param name="webApplication">Defines the sharepoint web application in which the work will delete the job.</param>
        public static void Uninstall(SPWebApplication webApplication)
        {
            SPJobDefinition jobFound = GetJob(webApplication);
            if (jobFound != null)
            {
                jobFound.Delete();
            }
        }

        /// <summary>
        /// Detects that the licensing job timer is currently executing within SharePoint foundation.
        /// </summary>
        /// <returns>True if timer is executing or false if it's not running.</returns>
        public static bool IsRunning()
        {
            // Only the Central Administration web application is searched, so a job installed in
            // another web application is not seen here.
            SPWebApplication webApplication = SPAdministrationWebApplication.Local;
            SPJobDefinition job = GetJob(webApplication);

            if (job == null)
            {
                throw new Exception("There is no licensing job. Reinstall product.");
            }

            Guid jobID = job.Id;
            SPRunningJob runningJob = null;

            // The last running entry that matches wins; the job counts as running only when that
            // entry's status is Online.
            foreach (SPRunningJob sparj in webApplication.RunningJobs)
            {
                if (jobID.Equals(sparj.JobDefinitionId))
                {
                    runningJob = sparj;
                }
            }

            if ((runningJob != null) && (SPRunningJobStatus.Online == runningJob.Status))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks job until next execution by setting up schedule for next day.
        /// </summary>
        public static bool Block()
        {
            SPWebApplication webApplication = SPAdministrationWebApplication.Local;
            SPJobDefinition job = GetJob(webApplication);

            if (job == null)
            {
                throw new Exception("There is no licensing job. Reinstall product.");
            }

            Guid jobID = job.Id;
            SPRunningJob runningJob = null;

            foreach (SPRunningJob sparj in webApplication.RunningJobs)
            {
                if (jobID.Equals(sparj.JobDefinitionId))
                {
                    runningJob = sparj;
                }
            }

            if ((runningJob != null) && (SPRunningJobStatus.Online == runningJob.Status))
            {
                return false;
            }

            job.Schedule = GetNextDailySchedule();
            job.Update();
            return true;
        }

        /// <summary>
        /// Unblocks job.
        /// </summary>
        public static bool Unblock()
        {
            SPWebApplication webApplication = SPAdministrationWebApplication.Local;
            SPJobDefinition jobFound = GetJob(webApplication);
            jobFound.Schedule = GetStandardDailySchedule();
            jobFound.Update();
            return true;
        }

        /// <summary>
        /// Returns standard daily schedule that executes work between 00:00:00am to 11:59:59pm.
        /// </summary>
        /// <returns>Standard daily schedule that executes work between 00:00:00am to 11:59:59pm</returns>
        private static SPSchedule GetStandardDailySchedule()
        {
            SPDailySchedule dailySchedule = new SPDailySchedule();
            dailySchedule.BeginHour = 0;
            dailySchedule.BeginMinute = 0;
            dailySchedule.BeginSecond = 0;
            dailySchedule.EndHour = 23;
            dailySchedule.EndMinute = 59;
            dailySchedule.EndSecond = 59;
            return dailySchedule;
        }

        /// <summary>
        /// Returns a daily schedule shifted to a later hour during which the work will be executed.
        /// </summary>
        /// <returns>Daily schedule shifted to a later hour during which the work will be executed.</returns>
        private static SPSchedule GetNextDailySchedule()
        {
            // The sum ranges from 6 to 29, so subtracting 12 once yields 1..17.
            int hour = DateTime.Now.Hour + 6;

            if (hour > 12)
            {
                hour = hour - 12;
            }

            // Keeps the window from starting at noon, so that a 12 from the first step becomes 11
            // and ends at 12:59:59.
            if (hour == 12)
            {
                hour--;
            }

            SPDailySchedule dailySchedule = new SPDailySchedule();
            dailySchedule.BeginHour = hour;
            dailySchedule.BeginMinute = 0;
            dailySchedule.BeginSecond = 0;
            dailySchedule.EndHour = hour + 1;
            dailySchedule.EndMinute = 59;
            dailySchedule.EndSecond = 59;
            return dailySchedule;
        }

        /// <summary>
        /// Returns job.
        /// </summary>
        /// <param name="webApplication">Defines the sharepoint web application in which the job is searched.</param>
        /// <returns>Returns job.</returns>
        private static SPJobDefinition GetJob(SPWebApplication webApplication)
        {
            // Linear scan by name; returns the first match, or null when there is none.
            foreach (SPJobDefinition job in webApplication.JobDefinitions)
            {
                if (jobName == job.Name)
                {
                    return job;
                }
            }
            return null;
        }

        /// <summary>
        /// Detects that licensing job timer has been installed.
        /// </summary>
        /// <param name="webApplication">Defines the sharepoint web application in which the work will verify job instalation.</param>
        /// <returns>Returns true if licensing job timer has been installed, otherwise false.</returns>
        private static bool IsInstalled(SPWebApplication webApplication)
        {
            return (GetJob(webApplication) != null);
        }
    }
}
