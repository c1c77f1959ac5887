/*
 * Offers two checkboxes, both checked at first, and exposes their current states as AddJobTimer
 * and StartJobTimer for the wizard to read at Finish.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Sysabex.Workbox.Migrator.Code.Steps
{
    /// <summary>What Finish does with the job that cleans the migrated content.</summary>
    public class TimerJobOptionsStep : WizardStep
    {
        private readonly CheckBox addCheckBox;
        private readonly CheckBox startCheckBox;

        public TimerJobOptionsStep()
        {
            this.addCheckBox = new CheckBox { Text = "Add the job that cleans the migrated content", Checked = true, Location = new Point(0, 0), Size = new Size(450, 24) };
            this.startCheckBox = new CheckBox { Text = "Enable the job", Checked = true, Location = new Point(0, 30), Size = new Size(450, 24) };
            this.Controls.AddRange(new Control[] { this.addCheckBox, this.startCheckBox });
        }

        public bool AddJobTimer
        {
            get { return this.addCheckBox.Checked; }
        }

        /// <summary>
        /// This box is independent of the first, so it can be true while AddJobTimer is false, and
        /// the reader decides how the two combine.
        /// </summary>
        public bool StartJobTimer
        {
            get { return this.startCheckBox.Checked; }
        }
    }
}
