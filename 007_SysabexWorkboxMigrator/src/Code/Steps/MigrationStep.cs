/*
 * Drives the migration from one page. Start runs MigrationManager.Migrate on a background thread,
 * which reports through UpdateWebProgress, UpdateListProgress and MigrationFinished, each passed
 * to the UI thread by RunOnUi. Pause alternates between asking MigrationManager to pause and
 * setting WaitHandler, on which the migration thread waits. Previous is disabled from Start until
 * MigrationFinished, and Start stays disabled, so the page runs one migration.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Sysabex.Workbox.Migrator.Code.Steps
{
    /// <summary>
    /// Runs the migration on a worker thread, shows its progress, and pauses and resumes it: the
    /// migration waits on WaitHandler while paused.
    /// </summary>
    public class MigrationStep : WizardStep
    {
        private readonly Label webLabel;
        private readonly Label listLabel;
        private readonly ProgressBar listProgress;
        private readonly Button startButton;
        private readonly Button pauseButton;
        /// <summary>
        /// True between a Pause click and the next Resume click; only the UI thread reads or writes
        /// it.
        /// </summary>
        private bool paused;

        public MigrationStep()
        {
            // Starts unsignalled, and each Set releases one waiting thread and resets, so one
            // Resume lets the migration past one wait.
            this.WaitHandler = new AutoResetEvent(false);
            this.AddLabel("Copies every workflow history item into the WorkBox database.", 0, 30);
            this.webLabel = this.AddLabel(string.Empty, 40, 40);
            this.listLabel = this.AddLabel(string.Empty, 90, 40);
            this.listProgress = new ProgressBar { Location = new Point(0, 140), Size = new Size(450, 20) };
            this.startButton = new Button { Text = "Start", Location = new Point(0, 180), Size = new Size(90, 27) };
            this.pauseButton = new Button { Text = "Pause", Location = new Point(100, 180), Size = new Size(90, 27), Enabled = false };
            this.startButton.Click += this.StartButton_Click;
            this.pauseButton.Click += this.PauseButton_Click;
            this.Controls.AddRange(new Control[] { this.listProgress, this.startButton, this.pauseButton });
        }

        public AutoResetEvent WaitHandler { get; private set; }

        private void StartButton_Click(object sender, EventArgs e)
        {
            MigrationManager.MigrationStarted = true;
            this.startButton.Enabled = false;
            this.pauseButton.Enabled = true;
            if (this.ParentWizard != null)
            {
                this.ParentWizard.ChangePreviousButtonState(false);
            }

            new Thread(() => MigrationManager.Migrate(this)) { IsBackground = true }.Start();
        }

        private void PauseButton_Click(object sender, EventArgs e)
        {
            if (this.paused)
            {
                // On Resume this signals the waiting migration thread instead of calling
                // MigrationManager again.
                this.WaitHandler.Set();
                this.pauseButton.Text = "Pause";
            }
            else
            {
                MigrationManager.Pause();
                this.pauseButton.Text = "Resume";
            }

            // Flipped after the branch, so the first click pauses and the second resumes.
            this.paused = !this.paused;
        }

        public void UpdateWebProgress(string nameOrUrl, int migratedWebs, int websCounter)
        {
            this.RunOnUi(() => this.webLabel.Text = string.Format("Web {0} of {1}: {2}", migratedWebs, websCounter, nameOrUrl));
        }

        public void UpdateListProgress(string listUrl, int copied, int toCopy)
        {
            this.RunOnUi(() =>
            {
                this.listLabel.Text = string.Format("List {0}: {1} of {2} items", listUrl, copied, toCopy);
                // At least 1, so a list with no items still gives a valid range; Maximum is set
                // before Value because Value must lie within it.
                this.listProgress.Maximum = Math.Max(toCopy, 1);
                // Clamped so that a count above the total cannot throw: copied 12 of 10 shows 10,
                // and 0 of 0 shows 0 of 1.
                this.listProgress.Value = Math.Min(copied, this.listProgress.Maximum);
            });
        }

        public void MigrationFinished()
        {
            MigrationManager.MigrationFinished = true;
            this.RunOnUi(() =>
            {
                this.listLabel.Text = "Migration finished.";
                this.pauseButton.Enabled = false;
                if (this.ParentWizard != null)
                {
                    this.ParentWizard.ChangeNextButtonState(true);
                    this.ParentWizard.ChangePreviousButtonState(true);
                }
            });
        }
    }
}
