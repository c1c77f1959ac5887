/*
 * Shows the wizard's opening page, a single fixed label explaining that history is counted, then
 * migrated with pause and resume, and that a cleanup job can be added.
 */
namespace Sysabex.Workbox.Migrator.Code.Steps
{
    public class StartInformationStep : WizardStep
    {
        public StartInformationStep()
        {
            this.AddLabel(
                "This wizard moves the workflow history of WorkBox 2.2 from the workflow history lists of this farm " +
                "into the WorkBox 2.3 database.\n\nIt counts the history items first, then migrates them; the migration " +
                "can be paused and resumed. At the end it can add the job that cleans the migrated content.\n\n" +
                "Click Next to count the history items.", 0, 200);
        }
    }
}
