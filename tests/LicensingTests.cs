/*
 * Tests the licensing components on a stubbed farm: product checks, the CAL user list receiver,
 * the licence timer job, mail to administrators, the licence feature and its global variables
 * store. Most tests load the sample farm. The feature tests instead build a fresh farm folder, so
 * the feature can create and remove its list, job and resource file there. Wherever a call reaches
 * the licence data, the tests expect a ClientLicensingException carrying the HiddenStore code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Sysabex.Utilities.Licensing.ClientLicensing;
using Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms;
using Sysabex.Utilities.Licensing.ClientLicensing.Settings;
using Xunit;

namespace Sysabex.Tests
{
    public class LicensingTests
    {
        internal const string LicenceFeature = "7e2c4a91-5d3b-4f08-9a6e-1c8b0d4f2e57";
        /// <summary>
        /// Error code expected whenever the licence store cannot be read; the licence pages show
        /// the same number.
        /// </summary>
        private const int HiddenStore = 15034;

        /// <summary>The sample farm in a folder of its own, with the hive and site folders beside it.</summary>
        private static string FarmFolder()
        {
            // A new GUID per call gives each test its own farm folder, so files written by one
            // test's feature cannot show up in another.
            string folder = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "hive", "Resources"));
            Directory.CreateDirectory(Path.Combine(folder, "site", "App_GlobalResources"));
            // The build output's resource files go into the hive. The feature test expects a
            // licence resource file under site/App_GlobalResources after activation, and none
            // after deactivation.
            foreach (string resx in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources")))
            {
                File.Copy(resx, Path.Combine(folder, "hive", "Resources", Path.GetFileName(resx)));
            }
            File.Copy(Path.Combine(Stands.Root, "stubs", "farm.xml"), Path.Combine(folder, "farm.xml"));
            Stands.UseFarm(Path.Combine(folder, "farm.xml"));
            return folder;
        }

        private static SPWeb AdminWeb
        {
            // Root web of the first Central Administration site collection, which holds both the
            // CAL user list and the global variables list.
            get { return SPAdministrationWebApplication.Local.Sites[0].RootWeb; }
        }

        [Fact]
        public void ProductChecks_RefuseWhileTheStoreCannotBeRead()
        {
            Stands.UseSampleFarm();
            // IsValid answers false instead of throwing, while the detailed call raises the
            // exception.
            Assert.False(ClientLicensingTool.IsValid("WorkBox"));
            var refusal = Assert.Throws<ClientLicensingException>(() => ClientLicensingTool.GetProductLicensingInfo("WorkBox"));
            Assert.Equal(HiddenStore, refusal.ErrorCode);
        }

        [Fact]
        public void CalUserList_ReceiverCancelsDeletesAndChecksTheUpdateHash()
        {
            Stands.UseSampleFarm();
            SPList users = AdminWeb.Lists["SysabexCALUserList"];
            Assert.Throws<SPException>(() => users.GetItemById(2).Delete());
            Assert.Equal(2, users.Items.Count);

            SPListItem anna = users.GetItemById(3);
            // A value that is not the expected hash makes Update fail and leaves the stored hash
            // empty.
            anna["dphash"] = "forged";
            Assert.Throws<SPException>(() => anna.Update());
            Assert.Equal("", users.GetItemById(3)["dphash"]);

            anna = users.GetItemById(3);
            // The accepted hash is StringCipher.Hash of the login followed by Update; with it, the
            // change is saved.
            anna["dphash"] = StringCipher.Hash("dp\\anna.nowakUpdate");
            anna.Update();
            Assert.Equal(StringCipher.Hash("dp\\anna.nowakUpdate"), users.GetItemById(3)["dphash"]);

            SPListItem jan = users.GetItemById(2);
            // Saving the login hashed with Delete instead is expected to remove the item, leaving
            // one user in the list.
            jan["dphash"] = StringCipher.Hash("dp\\jan.kowalskiDelete");
            jan.Update();
            Assert.Equal(new[] { "dp\\anna.nowak" }, users.Items.Select(i => (string)i["dpuser"]));
        }

        [Fact]
        public void TimerJob_IsInstalledBlockedUnblockedAndRefusesToRun()
        {
            Stands.UseSampleFarm();
            LicenseJobTimerControler.Install(SPAdministrationWebApplication.Local);
            SPJobDefinition job = SPAdministrationWebApplication.Local.JobDefinitions.Single(j => j.Name == "DPLicenseJobTimer");
            Assert.Equal("DP License Job Timer", job.Title);
            Assert.Equal("daily between 00:00:00 and 23:59:59", job.Schedule.ToString());
            Assert.IsType<LicenseJobTimer>(job);

            Assert.False(LicenseJobTimerControler.IsRunning());
            // Adding a running job to the stub makes IsRunning true. Block returns false while the
            // job runs and true once it is gone.
            var running = new SPRunningJob(job);
            FarmFile.RunningJobs.Add(running);
            Assert.True(LicenseJobTimerControler.IsRunning());
            Assert.False(LicenseJobTimerControler.Block());
            FarmFile.RunningJobs.Remove(running);
            Assert.True(LicenseJobTimerControler.Block());
            Assert.NotEqual("daily between 00:00:00 and 23:59:59", SPAdministrationWebApplication.Local.JobDefinitions.Single(j => j.Name == "DPLicenseJobTimer").Schedule.ToString());
            Assert.True(LicenseJobTimerControler.Unblock());
            Assert.Equal("daily between 00:00:00 and 23:59:59", SPAdministrationWebApplication.Local.JobDefinitions.Single(j => j.Name == "DPLicenseJobTimer").Schedule.ToString());

            Assert.Equal(HiddenStore, Assert.Throws<ClientLicensingException>(() => job.Execute(Guid.NewGuid())).ErrorCode);
            LicenseJobTimerControler.Uninstall(SPAdministrationWebApplication.Local);
            Assert.DoesNotContain(SPAdministrationWebApplication.Local.JobDefinitions, j => j.Name == "DPLicenseJobTimer");
        }

        [Fact]
        public void AdminMail_GoesToEachAdministratorThroughTheCentralAdministrationServer()
        {
            Stands.UseSampleFarm();
            // The sink on port 25 captures what AdminMailer sends, and Single asserts that exactly
            // one message arrived.
            using (var smtp = new SmtpSink(25))
            {
                AdminMailer.SendToAdministrator("CAL limit reached", "WorkBox has reached its CALs.");
                string mail = smtp.Messages.Single();
                Assert.Contains("From: spadmin@dp.test", mail);
                Assert.Contains("To: spadmin@dp.test", mail);
                Assert.Contains("Subject: CAL limit reached", mail);
            }
        }

        [Fact]
        public void Feature_CreatesTheGlobalStoreAndJob_ThenStopsAtTheLicenceStore_AndDeactivates()
        {
            string folder = FarmFolder();
            var feature = new Guid(LicenceFeature);
            // Activation fails at the licence store after part of its work is done. The following
            // asserts check that part: the hidden list with a required Variable field and full
            // rights for the admin account, the timer job, and the copied resource file.
            Assert.Equal(HiddenStore, Assert.Throws<ClientLicensingException>(() => SPWebService.ContentService.Features.Add(feature)).ErrorCode);
            SPList store = AdminWeb.GetList("/Lists/SysabexGlobalVariables");
            Assert.True(store.Hidden);
            Assert.True(store.Fields.GetFieldByInternalName("Variable").Required);
            Assert.True(store.DoesUserHavePermissions(new SPSite(AdminWeb.Site.ID).RootWeb.SiteUsers["dp\\spadmin"], SPBasePermissions.FullMask));
            Assert.Contains(SPAdministrationWebApplication.Local.JobDefinitions, j => j.Name == "DPLicenseJobTimer");
            Assert.True(File.Exists(Path.Combine(folder, "site", "App_GlobalResources", "Sysabex.Utilities.Licensing.LicenseManagement.resx")));

            // Removal undoes all three, and the feature is no longer listed, even though
            // activation threw.
            SPWebService.ContentService.Features.Remove(feature);
            Assert.DoesNotContain(SPAdministrationWebApplication.Local.JobDefinitions, j => j.Name == "DPLicenseJobTimer");
            Assert.False(File.Exists(Path.Combine(folder, "site", "App_GlobalResources", "Sysabex.Utilities.Licensing.LicenseManagement.resx")));
            Assert.Null(SPWebService.ContentService.Features[feature]);
        }

        [Fact]
        public void GlobalVariables_AreKeptInTheStoreList()
        {
            FarmFolder();
            // Activation is attempted only so that the store list exists; Assert.Throws absorbs
            // its expected failure.
            Assert.Throws<ClientLicensingException>(() => SPWebService.ContentService.Features.Add(new Guid(LicenceFeature)));
            Assert.False(GlobalVariables.Exists("CALXML_WorkBox"));
            Assert.True(GlobalVariables.Add("CALXML_WorkBox", "first", "CAL record"));
            Assert.True(GlobalVariables.Set("CALXML_WorkBox", "second"));
            Assert.Equal("second", GlobalVariables.Get("CALXML_WorkBox"));
            Assert.Equal("second", GlobalVariables.All()["CALXML_WorkBox"]);
            Assert.True(GlobalVariables.Remove("CALXML_WorkBox"));
            Assert.False(GlobalVariables.Exists("CALXML_WorkBox"));
        }
    }
}
