/*
 * Drives the migration wizard and MigrationManager on a stubbed farm and database.
 * MigrationManager keeps its flags and counters in static fields, so Farm loads a farm,
 * initialises Database and resets them before each test. The SQL the stub records is filtered to
 * AddHistoryEvent calls, one per migrated history item. Some tests edit the farm XML first to
 * shape the folders and items the migration walks.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Sysabex.Workbox.Migrator;
using Sysabex.Workbox.Migrator.Code;
using Sysabex.Workbox.Migrator.Code.Steps;
using Xunit;

namespace Sysabex.Tests
{
    public class MigrationWizardTests
    {
        private static void Reset()
        {
            // Without this reset, one test's finished flags and counts would carry into the next.
            MigrationManager.CountingFinished = MigrationManager.MigrationFinished = MigrationManager.MigrationStarted = false;
            MigrationManager.ItemsToMigrateCounter = MigrationManager.WebsCounter = 0;
            MigrationManager.MigratedElements = MigrationManager.MigratedWebs = 0;
        }

        /// <summary>
        /// change edits the farm document before use. The test disposes the returned Stands, which
        /// also holds the recorded SQL.
        /// </summary>
        private static Stands Farm(Action<XDocument> change = null)
        {
            var stands = new Stands();
            Stands.UseFarm(stands.Farm("farm.xml", change));
            Database.Initialize();
            Reset();
            return stands;
        }

        private static XElement Copy(XElement item, string field, string value)
        {
            var copy = new XElement(item);
            copy.SetAttributeValue(field, value);
            return copy;
        }

        private static string[] Calls(Stands stands)
        {
            // The recorded SQL has one statement per line, and only AddHistoryEvent RPCs count.
            return stands.Sql.Split('\n').Where(l => l.StartsWith("RPC AddHistoryEvent")).ToArray();
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds, pumping Windows Forms messages
            // between checks. The last assert fails if done never turned true.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        [Fact]
        public void Wizard_FindsWorkBoxDatabaseAndOpensOnFirstStep()
        {
            using (var stands = Farm())
            using (var form = new MainForm())
            {
                Assert.True(Database.IsWorkBoxInstalled());
                form.Show();
                Application.DoEvents();
                var content = form.Controls.Find("StepContentPanel", true).Single();
                Assert.IsType<StartInformationStep>(content.Controls.Cast<Control>().Single());
                Assert.False(form.Controls.Find("PreviousStepButton", true).Single().Enabled);
                form.Hide();

                // After switching to farm-target.xml, Initialize must run again before the check
                // reports no installed database.
                Stands.UseFarm(stands.Farm("farm-target.xml"));
                Database.Initialize();
                Assert.False(Database.IsWorkBoxInstalled());
            }
        }

        [Fact]
        public void Counting_AddsUpTheHistoryLists()
        {
            using (Farm())
            {
                MigrationManager.CountElementsToMigration(new CountElementsStep());
                Assert.Equal(9, MigrationManager.ItemsToMigrateCounter);
                Assert.Equal(2, MigrationManager.WebsCounter);
                Assert.True(MigrationManager.CountingFinished);
            }
        }

        [Fact]
        public void Migration_SendsOneAddHistoryEventPerItem_AndWaitsWhilePaused()
        {
            using (var stands = Farm())
            {
                var step = new MigrationStep();
                // Paused before starting, the worker sends nothing within a second; setting the
                // step's WaitHandler lets it go on.
                MigrationManager.Pause();
                var worker = new Thread(() => MigrationManager.Migrate(step));
                worker.Start();
                Thread.Sleep(1000);
                Assert.Empty(Calls(stands));
                step.WaitHandler.Set();
                // The 30-second Join limit turns a hang into a failed test.
                Assert.True(worker.Join(30000));

                string[] calls = Calls(stands);
                Assert.Equal(5, calls.Length);
                Assert.Contains("@WorkflowInstanceId='71c3e8a2-5f06-4b9d-8e14-2a6c9f0d3b57'", calls[0]);
                Assert.Contains("@AppId='c47e2b90-1d5a-4f36-8e2c-9b0a7d3f6e21', @SiteId='4d9e2a7c-1f35-4b80-a6c2-9e0d3b7f5a18', @WebId='0b6f3d9e-8a24-4c71-b5e0-3f9a2c6d8e14'", calls[0]);
                Assert.Contains("@ItemId=1, @UserLogin='dp\\anna.nowak', @UserId=7, @Occured='2014-03-05 09:15:30.0000000'", calls[1]);
                Assert.Contains("@WebId='3a7e1c9b-4d06-4f82-9b3e-0c5a8f2d6e71'", calls[3]);
                Assert.Contains("@WBVersion='2.2.0.0'", calls[4]);
                Assert.True(MigrationManager.MigrationFinished);
            }
        }

        [Fact]
        public void Summary_ShowsTheMigrationFigures()
        {
            using (Farm())
            {
                MigrationManager.CountElementsToMigration(new CountElementsStep());
                MigrationManager.Migrate(new MigrationStep());
                var summary = new SummaryStep();
                new Panel().Controls.Add(summary);
                Assert.StartsWith("Webs migrated: 2 of 2\nHistory items migrated: 7 of 9 counted", summary.Controls[0].Text);
            }
        }

        [Fact]
        public void Finish_AddsTheCleanFeatureAndEnablesItsJob()
        {
            using (Farm())
            using (var form = new MainForm())
            {
                // Detaches the form's MainForm_FormClosed handler, found by name through
                // reflection, so that handler does not run when the form closes.
                form.FormClosed -= (FormClosedEventHandler)Delegate.CreateDelegate(typeof(FormClosedEventHandler), form, "MainForm_FormClosed");
                form.Show();
                var next = (Button)form.Controls.Find("NextStepButton", true).Single();
                next.PerformClick();
                // The first click starts work, and WaitFor pumps messages until Next is enabled
                // again.
                WaitFor(() => next.Enabled);
                // With the flag set by hand, the next three clicks reach the last step, whose
                // button reads Finish.
                MigrationManager.MigrationFinished = true;
                for (int i = 0; i < 3; i++)
                {
                    next.PerformClick();
                }
                Assert.Equal("Finish", next.Text);
                next.PerformClick();

                Assert.NotNull(SPWebService.ContentService.Features[new Guid("0cf35fd8-d1a8-4e65-ba75-b7ced0af3f0d")]);
                Assert.False(SPAdministrationWebApplication.Local.JobDefinitions.Single(j => j.Name == "WBMigratedContentClean").IsDisabled);
            }
        }

        [Fact]
        public void Migration_TakesItemsPlacedDirectlyInTheGuidFolder()
        {
            using (var stands = Farm(farm =>
            {
                // The items of folder 1 move up into its parent and the last web is removed. Items
                // placed straight in the GUID folder must still be found, giving 3 calls.
                XElement folder = farm.Descendants("Folder").First(f => (string)f.Attribute("Name") == "1");
                folder.Parent.Add(folder.Elements());
                folder.Remove();
                farm.Descendants("Web").Last().Remove();
            }))
            {
                MigrationManager.Migrate(new MigrationStep());
                Assert.Equal(3, Calls(stands).Length);
            }
        }

        [Fact]
        public void Migration_ClassifiesEvents_SkipsBadItems_AndPagesBy500()
        {
            const string guid = "71c3e8a2-5f06-4b9d-8e14-2a6c9f0d3b57";
            using (var stands = Farm(farm =>
            {
                // Folder 1 is rebuilt from one sample item: four descriptions, one invalid
                // workflow instance id, and 1100 items with distinct ids, which is more than two
                // pages of 500.
                XElement folder = farm.Descendants("Folder").First(f => (string)f.Attribute("Name") == "1");
                XElement sample = folder.Elements("Item").First();
                folder.RemoveNodes();
                foreach (string description in new[] { "Decision:Route", "Custom:Thing", "Plain", "WBBindParamInfo:Due" })
                {
                    folder.Add(Copy(sample, "DLC_Description", description));
                }
                folder.Add(Copy(sample, "WorkflowInstance", "not a guid"));
                for (int i = 0; i < 1100; i++)
                {
                    folder.Add(Copy(sample, "Item", (100 + i).ToString()));
                }
                farm.Descendants("Web").Last().Remove();
            }))
            {
                MigrationManager.Migrate(new MigrationStep());
                string[] calls = Calls(stands);
                // 4 + 1 + 1100 = 1105 items; dropping the one with the bad instance id leaves
                // 1104.
                Assert.Equal(1104, calls.Length);
                // The text before the colon picks the event type and the rest becomes the name.
                // Without a colon, the type is -1 and the name is empty.
                Assert.Contains("@EventType=4, @EventName='Route'", calls[0]);
                Assert.Contains("@EventType=5, @EventName='Thing'", calls[1]);
                Assert.Contains("@EventType=-1, @EventName=''", calls[2]);
                Assert.Contains("@EventType=8, @EventName='Due'", calls[3]);
                // Distinct ItemIds across all 1100 paged items show that no page was read twice or
                // skipped.
                Assert.Equal(1100, calls.Skip(4).Select(c => c.Substring(c.IndexOf("@ItemId="))).Distinct().Count());
                Assert.All(calls, c => Assert.Contains(guid, c));
            }
        }
    }
}
