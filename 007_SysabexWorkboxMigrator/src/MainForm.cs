/*
 * Runs the migrator as a wizard with five steps, each a UserControl kept in Steps and keyed by
 * StepType. On load it starts the logger, finds the WorkBox database and checks for administrator
 * rights, and only then builds the steps. Next and Previous move CurrentStep one enum value at a
 * time and put the matching control into StepContentPanel. The step's name label, found by the
 * name "<StepType>Label", is shown in bold. Button states come from the current step and the
 * MigrationManager flags. Finish on the last step sets up the cleanup timer job and closes, and
 * closing ends the process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Security.Principal;
using System.Windows.Forms;
using Sysabex.Workbox.Migrator.Code;
using Sysabex.Workbox.Migrator.Code.Steps;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Workbox.Migrator
{
    public partial class MainForm : Form
    {
        #region Member variables

        /// <summary>
        /// Filled only by AddSteps on Load, so it stays null if the form is disposed before that.
        /// </summary>
        private Dictionary<StepType, UserControl> Steps;
        private StepType CurrentStep;
        /// <summary>
        /// FirstStep and LastStep bound the moves: Previous does nothing at FirstStep, and Next at
        /// LastStep runs FinishClicked instead of moving.
        /// </summary>
        private StepType FirstStep;
        private StepType LastStep;

        #endregion

        #region Constructors

        public MainForm()
        {
            this.InitializeComponent();
            // The first step has nothing before it, so Previous starts disabled;
            // ProcessButtonsState keeps it that way for StartInformation.
            this.PreviousStepButton.Enabled = false;
            this.CopyrightLabel.Text += DateTime.Now.Year.ToString();
            this.SetIcon();
            this.SetBanner();
            // AddSteps has not run yet, so CurrentStep still holds the default StepType value
            // here. The label bolded is the one whose name matches that value.
            this.BoldCurrentStepLabel();
        }

        #endregion

        #region Events

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The logger comes first so that the database lookup and the checks below are all
            // written to the log file.
            Logger.Initialize("MigrationLog.txt");
            Database.Initialize();
            Logger.AddLog(LogType.Information, "Check if Workbox is installed.");
            if (!Database.IsWorkBoxInstalled())
            {
                Logger.AddLog(LogType.Error, "Workbox is not installed. Migration will not be performed. Displaying MessageBox with appropriate communicate.");
                MessageBox.Show(
                    "WorkBox 2.3 is not installed od your computer (WorkBox database not found). Firstly install WorkBox, then start Migration tool.",
                    "Workbox not installed",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                // Dispose does not stop this handler, so it returns here to skip the
                // administrator check and AddSteps on a disposed form.
                this.Dispose();
                return;
            }

            // This check runs only after the database is found, so a machine without WorkBox never
            // gets here.
            if (!this.IsUserAdministrator())
            {
                MessageBox.Show(
                    "You do not have administrator privileges. Migration will not perform until you run it as administrator.",
                    "Permission error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                this.Dispose();
                return;
            }

            this.AddSteps();
        }

        private void NextStepButton_Click(object sender, EventArgs e)
        {
            try
            {
                // On the last step the Next button reads "Finish" (set in ProcessButtonsState), so
                // a click completes the wizard instead of moving on.
                if (this.CurrentStep == this.LastStep)
                {
                    this.FinishClicked();
                }
                else
                {
                    // The old label is unbolded before CurrentStep changes, because both helpers
                    // find their label from CurrentStep.
                    this.UnboldCurentStepLabel();
                    // The next step is simply the next enum value. If Steps has no entry for it,
                    // the lookup two lines down throws, the panel is left empty and the click is
                    // only logged.
                    this.CurrentStep++;
                    this.StepContentPanel.Controls.Clear();
                    this.StepContentPanel.Controls.Add(this.Steps[this.CurrentStep]);
                    this.BoldCurrentStepLabel();
                }

                // This runs after the move too, so the Next and Previous states match the new
                // step.
                this.ProcessButtonsState();
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Exception, "Exception occured when performing NextStepButton Click event.", ex);
            }
        }

        private void PreviousStepButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Leaving the last step restores the text "Next" that ProcessButtonsState replaced
                // with "Finish".
                if (this.CurrentStep == this.LastStep)
                {
                    this.NextStepButton.Text = "Next";
                }

                if (this.CurrentStep != this.FirstStep)
                {
                    this.UnboldCurentStepLabel();
                    this.CurrentStep--;
                    this.StepContentPanel.Controls.Clear();
                    this.StepContentPanel.Controls.Add(this.Steps[this.CurrentStep]);
                    this.BoldCurrentStepLabel();
                }

                this.ProcessButtonsState();
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Exception, "Exception occured when performing PreviousStepButton Click event.", ex);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This and ChangePreviousButtonState are public so that step controls given this form
        /// through SetParent can switch the buttons themselves.
        /// </summary>
        public void ChangeNextButtonState(bool enabled)
        {
            this.NextStepButton.Enabled = enabled;
        }

        public void ChangePreviousButtonState(bool enabled)
        {
            this.PreviousStepButton.Enabled = enabled;
        }

        /// <summary>
        /// Both buttons are enabled first, and each case only disables or relabels. For example, on
        /// CountElements with counting not finished, Next is off and Previous is on; on Summary
        /// both stay on.
        /// </summary>
        public void ProcessButtonsState()
        {
            this.NextStepButton.Enabled = true;
            this.PreviousStepButton.Enabled = true;

            switch (this.CurrentStep)
            {
                case StepType.StartInformation:
                    { this.PreviousStepButton.Enabled = false; break; }

                case StepType.CountElements:
                    {
                        // Next on CountElements and Migration stays off until MigrationManager
                        // reports that the work is finished.
                        if (!MigrationManager.CountingFinished)
                        {
                            this.NextStepButton.Enabled = false;
                        }

                        break;
                    }

                case StepType.Migration:
                    {
                        if (!MigrationManager.MigrationFinished)
                        {
                            this.NextStepButton.Enabled = false;
                        }

                        break;
                    }

                case StepType.TimerJob:
                    {
                        // The text is changed only on TimerJob and is set back to "Next" only by
                        // PreviousStepButton_Click.
                        this.NextStepButton.Text = "Finish";
                        break;
                    }
            }
        }

        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns whether the current Windows identity is in the built-in Administrators role, and
        /// false if the check throws.
        /// </summary>
        private bool IsUserAdministrator()
        {
            bool isAdmin = false;
            try
            {
                Logger.AddLog(LogType.Information, "Checking if user has administrative privileges");
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                Logger.AddLog(LogType.Information, "User has administrative privileges. ");
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
                Logger.AddLog(LogType.Exception, "User does not have administrative privielges. Migration will not start.", ex);
            }
            catch (Exception ex)
            {
                isAdmin = false;
                Logger.AddLog(LogType.Exception, "User does not have administrative privielges. Migration will not start.", ex);
            }

            return isAdmin;
        }

        /// <summary>
        /// Builds all five step controls up front, so each keeps its state when the user moves back
        /// and forth; only the controls shown in the panel change.
        /// </summary>
        private void AddSteps()
        {
            try
            {
                Logger.AddLog(LogType.Information, "Adding steps.");
                this.Steps = new Dictionary<StepType, UserControl>();
                StartInformationStep startInformation = new StartInformationStep();
                CountElementsStep countElements = new CountElementsStep();
                MigrationStep migration = new MigrationStep();
                SummaryStep summary = new SummaryStep();
                TimerJobOptionsStep timerJobOptions = new TimerJobOptionsStep();

                this.Steps.Add(StepType.StartInformation, startInformation);
                this.Steps.Add(StepType.CountElements, countElements);
                this.Steps.Add(StepType.Migration, migration);
                this.Steps.Add(StepType.Summary, summary);
                this.Steps.Add(StepType.TimerJob, timerJobOptions);

                // Only these two steps get a reference to the form, since their progress decides
                // whether Next is enabled.
                countElements.SetParent(this);
                migration.SetParent(this);

                this.FirstStep = StepType.StartInformation;
                this.LastStep = StepType.TimerJob;
                this.CurrentStep = this.FirstStep;
                Logger.AddLog(LogType.Information, "Steps added.");
                // Only the first step's control is placed in the panel here; later moves swap it
                // out.
                this.StepContentPanel.Controls.Add(this.Steps[this.CurrentStep]);
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Exception, "Exception occured when adding steps.", ex);
            }
        }

        /// <summary>
        /// Runs when Finish is clicked. If the options step asks for it, it registers the feature
        /// with the fixed id on the SharePoint content service. A feature that is already there is
        /// removed and added again, each change saved with Update. When the job should also start,
        /// it waits for the job definition, then enables it.
        /// </summary>
        private void FinishClicked()
        {
            try
            {
                Logger.AddLog(LogType.Information, "Adding cleaning job timer.");
                TimerJobOptionsStep step = (TimerJobOptionsStep)this.Steps[StepType.TimerJob];
                if (step.AddJobTimer)
                {
                    Guid id = new Guid("0cf35fd8-d1a8-4e65-ba75-b7ced0af3f0d");
                    Logger.AddLog(LogType.Information, "Checking if job timer feature already exists.");
                    if (SPWebService.ContentService.Features[id] != null)
                    {
                        Logger.AddLog(LogType.Information, "Job timer feature already exists. It will be removed now.");
                        SPWebService.ContentService.Features.Remove(id);
                        SPWebService.ContentService.Update();
                        Logger.AddLog(LogType.Information, "Job timer feature removed successfully.");
                    }
                    else
                    {
                        Logger.AddLog(LogType.Information, "Job timer feature does not exists. ");
                    }

                    Logger.AddLog(LogType.Information, "Now job timer feature will be added.");

                    SPWebService.ContentService.Features.Add(id);
                    SPWebService.ContentService.Update();

                    Logger.AddLog(LogType.Information, "Job timer feature addded successfully.");
                    Logger.AddLog(LogType.Information, "Checking if job timer should be enabled.");
                    if (step.StartJobTimer)
                    {
                        Logger.AddLog(LogType.Information, "Job timer start option checked. Job timer will be enabled.");
                        SPJobDefinition job = this.GetJob();
                        int i = 0;
                        // GetJob is tried up to 15 more times, one second apart, because the job
                        // may not exist right after the feature is added. The UI thread blocks for
                        // up to about 15 seconds.
                        while (job == null && i < 15)
                        {
                            System.Threading.Thread.Sleep(1000);
                            job = this.GetJob();
                            i++;
                        }

                        // When the job never appears, the user is asked to enable it by hand
                        // instead of failing.
                        if (job == null)
                        {
                            MessageBox.Show("Cannot enable job, it is still not added. Please enable job manually.");
                        }
                        else
                        {
                            Logger.AddLog(LogType.Information, "Enabling job timer.");
                            job.IsDisabled = false;
                            job.Update();
                            Logger.AddLog(LogType.Information, "Job timer enabled");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Exception, "Exception occured when performing job timer related tasks.", ex);
            }

            // Closing raises FormClosed, which ends the whole process.
            this.Close();
        }

        /// <summary>
        /// Searches the Central Administration web application's job definitions for the exact name
        /// and returns the first match, or null when there is none.
        /// </summary>
        private SPJobDefinition GetJob()
        {
            foreach (SPJobDefinition job in SPAdministrationWebApplication.Local.JobDefinitions)
            {
                if (job.Name == "WBMigratedContentClean")
                {
                    return job;
                }
            }

            return null;
        }

        private void UnboldCurentStepLabel()
        {
            try
            {
                // For CurrentStep Migration this looks up "MigrationLabel", searching child
                // controls such as StepNamesPanel. If no label matches, First throws and the error
                // is only logged.
                Label label = (Label)(this.Controls.Find(this.CurrentStep.ToString() + "Label", true).First());
                // A new Font is built from the old one, so the family and size stay and only the
                // style changes.
                label.Font = new Font(label.Font, FontStyle.Regular);
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Exception, "Exception occured when trying to unbold label.", ex);
            }
        }

        private void BoldCurrentStepLabel()
        {
            try
            {
                Label label = (Label)(this.Controls.Find(this.CurrentStep.ToString() + "Label", true).First());
                label.Font = new Font(label.Font, FontStyle.Bold);
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Exception, "Exception occured when trying to bold label.", ex);
            }
        }

        /// <summary>
        /// Loads wb.ico from the Files folder. Any failure leaves the form's default icon in place.
        /// </summary>
        private void SetIcon()
        {
            Icon icon = null;
            var iconFileName = string.Empty;
            try
            {
                iconFileName = "wb.ico";
                if (!string.IsNullOrEmpty(iconFileName))
                {
                    icon = new Icon(GetFilesFolderPath() + iconFileName);
                    this.Icon = icon;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Loads Banner.png from the Files folder. If loading fails, image stays null and the
        /// banner panel shows no background image.
        /// </summary>
        private void SetBanner()
        {
            Image image = null;
            var imageFileName = string.Empty;
            try
            {
                imageFileName = "Banner.png";
                if (!string.IsNullOrEmpty(imageFileName))
                {
                    image = Image.FromFile(GetFilesFolderPath() + imageFileName);
                }
            }
            catch (Exception ex)
            {
            }

            var backgroundImage = image;
            this.BannerPanel.BackgroundImage = backgroundImage;
        }

        #endregion

        #region Public static methods

        public static string GetFilesFolderPath()
        {
            // Files live in a Files folder beside the executable, for example <startup
            // folder>\Files\Banner.png.
            return Application.StartupPath + "\\Files\\";
        }

        #endregion

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
            // Environment.Exit ends the process with exit code 0 even if other threads are still
            // running.
            Environment.Exit(0);
        }
    }

}
