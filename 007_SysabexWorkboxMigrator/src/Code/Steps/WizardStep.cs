using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sysabex.Workbox.Migrator.Code.Steps
{
    /// <summary>
    /// A step's page in the wizard. Work that runs on a worker thread reports through RunOnUi, so
    /// the page and the wizard's buttons change on the UI thread.
    /// </summary>
    public class WizardStep : UserControl
    {
        protected MainForm ParentWizard;

        public WizardStep()
        {
            this.Size = new Size(456, 310);
        }

        public void SetParent(MainForm parent)
        {
            this.ParentWizard = parent;
        }

        protected Label AddLabel(string text, int top, int height)
        {
            var label = new Label { Text = text, Location = new Point(0, top), Size = new Size(450, height) };
            this.Controls.Add(label);
            return label;
        }

        protected void RunOnUi(Action action)
        {
            if (this.IsHandleCreated && this.InvokeRequired)
            {
                this.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
