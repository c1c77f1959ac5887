/*
 * Shows a running count of history items. Load starts MigrationManager.CountElementsToMigration on
 * a background thread, which reports back through UpdateCounter until it passes finished. Only
 * then is CountingFinished set and the wizard's Next button enabled.
 */
using System;
using System.Threading;

namespace Sysabex.Workbox.Migrator.Code.Steps
{
    /// <summary>Counts the history items on a worker thread when it is first shown.</summary>
    public class CountElementsStep : WizardStep
    {
        private readonly System.Windows.Forms.Label counterLabel;

        public CountElementsStep()
        {
            this.AddLabel("Counting the workflow history items of every web in the farm.", 0, 40);
            this.counterLabel = this.AddLabel("History items found: 0", 50, 20);
            this.Load += this.CountElementsStep_Load;
        }

        private void CountElementsStep_Load(object sender, EventArgs e)
        {
            // IsBackground lets the application exit while counting is still running.
            new Thread(() => MigrationManager.CountElementsToMigration(this)) { IsBackground = true }.Start();
        }

        public void UpdateCounter(int itemCount, bool finished)
        {
            if (finished)
            {
                // This is set on the worker thread before the label changes, so it is already true
                // when Next becomes enabled.
                MigrationManager.CountingFinished = true;
            }

            this.RunOnUi(() =>
            {
                this.counterLabel.Text = string.Format(finished ? "History items to migrate: {0}. Counting finished." : "History items found: {0}", itemCount);
                if (finished && this.ParentWizard != null)
                {
                    this.ParentWizard.ChangeNextButtonState(true);
                }
            });
        }
    }
}
