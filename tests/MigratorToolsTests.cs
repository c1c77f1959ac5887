/*
 * Runs the two migrator programs end to end in a fresh Stands harness. The source program reads a
 * farm file and writes a data file into the harness folder. The target program reads that data
 * file and sends SQL to the Tds.exe process, whose log the tests inspect. The target test
 * therefore runs the source first. The last test checks that a missing or malformed data file
 * leaves the log with no RPC or BATCH entry.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Sysabex.Tests
{
    public class MigratorToolsTests
    {
        /// <summary>
        /// The database name is DP_DB_ followed by a farm id: SourceFarm as written from farm.xml,
        /// and TargetFarm as expected after the target run on farm-target.xml.
        /// </summary>
        private const string SourceFarm = "3f2a9c1e-5b7d-4e80-9a61-0c4d2e8f7b10";
        private const string TargetFarm = "a6d04f7c-2e91-4b3a-8c5d-1f7e9b2a0c64";

        [Fact]
        public void Source_WritesFarmDatabaseAndApplications()
        {
            using (var stands = new Stands())
            {
                stands.Run("WorkboxSP2013MigratorSource.exe", stands.Farm("farm.xml"));
                // The data file's first line is the database name. It is followed by one line per
                // web application: its URL and an id, separated by a space.
                Assert.Equal(new[]
                {
                    "DP_DB_" + SourceFarm,
                    "http://127.0.0.1:2013/ 8b1e4d2a-6c3f-4a57-b9e0-2d7f5a1c9e33",
                    "http://127.0.0.1:8081/ c47e2b90-1d5a-4f36-8e2c-9b0a7d3f6e21",
                    "http://127.0.0.1:8082/ e19d6a3b-7f24-4c8e-a5b1-6d2c0f9e8a47",
                }, File.ReadAllLines(Path.Combine(stands.Folder, "WorkboxSP2013Migration.txt")));
            }
        }

        [Fact]
        public void Target_SwapsApplicationIdsThenRenamesDatabase()
        {
            using (var stands = new Stands())
            {
                stands.Run("WorkboxSP2013MigratorSource.exe", stands.Farm("farm.xml"));
                stands.Run("WorkboxSP2013MigratorTarget.exe", stands.Farm("farm-target.xml"));
                // Keeps only the log lines for statements sent (RPC or BATCH), so the indexes
                // below count statements and nothing else.
                var sql = stands.Sql.Split('\n').Where(l => l.StartsWith("RPC") || l.StartsWith("BATCH")).ToList();
                // Thirteen statements in all. The first twelve run in the source database, with
                // the id swaps at positions 1 and 7 and the History update at 5. The test pins the
                // rename as the thirteenth statement, after every update made under the old name.
                Assert.Equal(13, sql.Count);
                Assert.Contains("UPDATE History SET AppId = @newGuid WHERE AppId = @oldGuid", sql[5]);
                Assert.Contains("@oldGuid='c47e2b90-1d5a-4f36-8e2c-9b0a7d3f6e21', @newGuid='7a3c9e1f-4b2d-4e6a-9f08-3d5b1c7e2a18'", sql[1]);
                Assert.Contains("@oldGuid='e19d6a3b-7f24-4c8e-a5b1-6d2c0f9e8a47', @newGuid='2f8b6d4a-0c3e-4a79-8d1b-9e5f7a3c6b02'", sql[7]);
                Assert.All(sql.Take(12), l => Assert.Contains("use \"DP_DB_" + SourceFarm + "\"", l));
                Assert.Contains("MODIFY NAME = \"DP_DB_" + TargetFarm + "\"", sql[12]);
            }
        }

        [Fact]
        public void Target_StopsBeforeAnyChange_OnBadOrMissingDataFile()
        {
            using (var stands = new Stands())
            {
                string farm = stands.Farm("farm-target.xml");
                // With no data file written yet, the target reports it missing in its output.
                Assert.Contains("does not exist in current location", stands.Run("WorkboxSP2013MigratorTarget.exe", farm));

                // A data file whose application line has no id after the URL. The target is
                // expected to send no statement at all for it.
                File.WriteAllLines(Path.Combine(stands.Folder, "WorkboxSP2013Migration.txt"), new[] { "DP_DB_" + SourceFarm, "http://127.0.0.1:8081/" });
                stands.Run("WorkboxSP2013MigratorTarget.exe", farm);
                Assert.DoesNotContain("RPC", stands.Sql);
                Assert.DoesNotContain("BATCH", stands.Sql);
            }
        }
    }
}
