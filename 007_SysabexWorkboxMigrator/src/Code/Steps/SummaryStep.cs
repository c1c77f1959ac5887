/*
 * Builds its text from MigrationManager's static counters each time the page gets a new parent, so
 * it shows the figures of that moment.
 */
using System;

namespace Sysabex.Workbox.Migrator.Code.Steps
{
    /// <summary>Shows the migration's figures each time it is shown.</summary>
    public class SummaryStep : WizardStep
    {
        private readonly System.Windows.Forms.Label summaryLabel;

        public SummaryStep()
        {
            this.summaryLabel = this.AddLabel(string.Empty, 0, 120);
            this.ParentChanged += (sender, e) => this.summaryLabel.Text = Summary;
        }

        internal static string Summary
        {
            get
            {
                // hh is the hours part of the TimeSpan without its days, so 26 hours shows as
                // 02:00:00.
                return string.Format(
                    "Webs migrated: {0} of {1}\nHistory items migrated: {2} of {3} counted\nMigration time: {4:hh\\:mm\\:ss}",
                    MigrationManager.MigratedWebs, MigrationManager.WebsCounter,
                    MigrationManager.MigratedElements, MigrationManager.ItemsToMigrateCounter,
                    MigrationManager.MigrationTime);
            }
        }
    }
}
