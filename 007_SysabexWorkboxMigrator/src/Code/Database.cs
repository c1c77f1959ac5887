/*
 * Finds the WorkBox database on the local SharePoint farm and keeps it for the rest of the run.
 * Initialize builds the expected name from the farm id. LoadDatabase then looks through the
 * databases of the Central Administration web service's default database instance for that exact
 * name. A match is stored, with its connection string, in static fields. IsWorkBoxInstalled only
 * reports whether a match was stored, so Initialize must run before it.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Workbox.Migrator.Code
{
    public static class Database
    {
        #region Member variables

        /// <summary>
        /// Holds the matched database, or null when none was found or the lookup failed; it is the
        /// only state IsWorkBoxInstalled reads.
        /// </summary>
        private static SPDatabase DatabaseObject;

        #endregion

        #region Properties

        private static string _name;
        public static string Name
        {
            get
            {
                return _name;
            }
        }

        private static string _databaseConnectionString;

        public static string DatabaseConnectionString
        {
            get
            {
                return _databaseConnectionString;
            }
        }

        #endregion

        #region Public methods

        public static void Initialize()
        {
            Logger.AddLog(LogType.Information, "Database initialization.");
            DatabaseObject = null;

            // The name is "DP_DB_" followed by the farm Guid in its default hyphenated form, so
            // the expected name differs from farm to farm.
            _name = "DP_DB_" + SPFarm.Local.Id.ToString();

            LoadDatabase();
            Logger.AddLog(LogType.Information, "Database initialization done.");
        }

        public static bool IsWorkBoxInstalled()
        {
            return DatabaseObject != null;
        }

        #endregion

        #region Private methods

        private static SPDatabase LoadDatabase()
        {
            DatabaseObject = null;
            try
            {
                SPAdministrationWebApplication wa = SPAdministrationWebApplication.Local;

                Logger.AddLog(LogType.Information, "Looking for WorkBox database.");
                Logger.AddLog(LogType.Information, string.Format("Iterating through databases to find one with name: {0}", Name));
                foreach (SPDatabase database in wa.WebService.DefaultDatabaseInstance.Databases)
                {
                    // This is a case-sensitive ordinal comparison, and the first database that
                    // matches ends the scan.
                    if (database.Name == Name)
                    {
                        Logger.AddLog(LogType.Information, "Database found.");
                        DatabaseObject = database;
                        _databaseConnectionString = database.DatabaseConnectionString;
                        return DatabaseObject;
                    }
                }
                Logger.AddLog(LogType.Information, "Database not found.");
            }
            catch (Exception ex)
            {
                // Any exception leaves DatabaseObject null, so callers see WorkBox as not
                // installed rather than getting an error.
                Logger.AddLog(LogType.Exception, "Exception when looking for database.", ex);
            }

            return DatabaseObject;
        }

        #endregion
    }
}
