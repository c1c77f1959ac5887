/*
 * Exercises the licence object model: a License built from typed parameters and read through its
 * ILicense view, a LicenseFile round-tripped through Serializer, and the clear text of a FarmKey.
 * Make's dates are relative to the current UTC time, so the expiry figures hold whatever day the
 * tests run.
 */
using System;
using Sysabex.Utilities.Licensing.ObjectModel;
using Xunit;

namespace Sysabex.Tests
{
    public class LicenseObjectModelTests
    {
        private static License Make()
        {
            var license = new License("L1") { Name = "WorkBox" };
            license.Parameters.Add(new SingleParameter<bool>("IsTrial", true));
            license.Parameters.Add(new SingleParameter<int>("CAL", 25));
            // The end date is 9.5 days ahead, yet DaysToExpire is expected to be 10, so part of a
            // day counts as a whole day.
            license.Parameters.Add(new SingleParameter<DateTime>("EndDate", DateTime.UtcNow.AddDays(9.5)));
            license.Parameters.Add(new SingleParameter<DateTime>("MaintenanceEndDate", DateTime.UtcNow.AddDays(-1)));
            license.Parameters.Add(new RangeParameter<int>("WFE", 2, 4));
            return license;
        }

        [Fact]
        public void Parameters_AreReadThroughILicense()
        {
            ILicense license = Make();
            Assert.True(license.Trial);
            Assert.True(license.CalEnabled);
            Assert.Equal(25, license.Cals);
            Assert.True(license.TimeLimited);
            Assert.Equal(10, license.DaysToExpire);
            Assert.False(license.HasMaintenance);
            // Make adds no DeploymentCount, and 1 is expected; the next test shows that a negative
            // value also gives 1.
            Assert.Equal(1, license.DeploymentCount);
            Assert.Equal(2, license.GetParameterValue("WFE"));
            Assert.Equal(25, license.GetParameterValue("CAL"));
        }

        [Fact]
        public void MissingOrEmptyParameters_FallBackToDefaults()
        {
            ILicense license = new License("L2");
            license.Parameters.Add(new SingleParameter<int>("CAL", 0));
            license.Parameters.Add(new SingleParameter<int>("DeploymentCount", -3));
            license.Parameters.Add(new SingleParameter<DateTime>("MaintenanceEndDate"));
            Assert.False(license.CalEnabled);
            Assert.Equal(-1, license.Cals);
            Assert.Equal(-1, license.DaysToExpire);
            Assert.Equal(1, license.DeploymentCount);
            Assert.Null(license.GetParameterValue("MaintenanceEndDate"));
            // Lookup is case-sensitive: 'cal' finds nothing even though a 'CAL' parameter exists.
            Assert.Null(license.GetParameterValue("cal"));
            Assert.Throws<NotSupportedException>(() => license.CalsUsed);
        }

        [Fact]
        public void LicenseFile_SurvivesSerialization()
        {
            var xml = Serializer.SerializeObject(new LicenseFile(3, Make()));
            var file = Serializer.DeserializeObject<LicenseFile>(xml);
            Assert.Equal(3, file.Version);
            Assert.Equal("WorkBox", file.License.Name);
            Assert.Equal(25, file.License.Cals);
            // Index 4 is WFE, the fifth parameter Make adds, so the cast depends on the parameter
            // order surviving the round trip.
            Assert.Equal(4, ((IRangeParameter<int>)file.License.Parameters[4]).MaxValue);
            // An empty string deserializes to null instead of throwing.
            Assert.Null(Serializer.DeserializeObject<LicenseFile>(""));
        }

        [Fact]
        public void FarmKey_InterleavesFarmIdAndTime()
        {
            var farm = new Guid("11111111-2222-3333-4444-555555555555");
            var key = FarmKey.Create("k", farm, new DateTime(2024, 3, 5, 9, 7, 30), 1, "p");
            // Each GUID group is followed in turn by year, month, day, hour and minute, unpadded;
            // seconds and the other arguments do not appear.
            Assert.Equal("11111111-2024-2222-3-3333-5-4444-9-555555555555-7", key.GetClearKey());
        }
    }
}
