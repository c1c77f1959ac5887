/*
 * Checks the licence administration pages that a local host serves under /_admin/ after running
 * the licence feature's activation command. xUnit creates one Host for the class and passes that
 * same instance to each test. The activation therefore runs once, and every test reads its log or
 * fetches a page. The tests expect the pages to report that the licence store cannot be read: two
 * render the error with status 200, and two answer 500 naming ClientLicensingException.
 */
using System.Net;
using Xunit;

namespace Sysabex.Tests
{
    /// <summary>The licence pages, served by the host after it activated the licence feature.</summary>
    public class LicencePagesTests : IClassFixture<LicencePagesTests.Host>
    {
        public class Host : ServedFarm
        {
            public Host()
                : base("feature activate " + LicensingTests.LicenceFeature)
            {
            }
        }

        private readonly Host served;

        public LicencePagesTests(Host served)
        {
            this.served = served;
        }

        /// <summary>
        /// Prefixes the page with the fixed admin base address and returns the status separately,
        /// so each test can assert it beside the body.
        /// </summary>
        private static string Get(string page, out HttpStatusCode status)
        {
            return ServedFarm.Get("http://127.0.0.1:2013/_admin/" + page, out status);
        }

        [Fact]
        public void FeatureActivation_StopsAtTheLicenceStore()
        {
            // StartsWith requires the activation command's failure to open the log, ahead of the
            // serving line checked next.
            Assert.StartsWith("feature activate " + LicensingTests.LicenceFeature + " failed: ", served.Log);
            Assert.Contains("Serving http://127.0.0.1:2013/", served.Log);
        }

        [Fact]
        public void OverviewPage_SaysTheLicenceStoreCannotBeRead()
        {
            HttpStatusCode status;
            string page = Get("DPLicenseManagement.aspx", out status);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("License information can not decrypted.   Error code: 15034", page);
        }

        [Fact]
        public void ProductKeyDownload_ShowsTheRefusalInsteadOfAKey()
        {
            HttpStatusCode status;
            string page = Get("DPFileDownload.aspx?pkfor=WorkBox", out status);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("<span id=\"lblErrorMessage\">License information can not decrypted.   Error code: 15034</span>", page);
        }

        [Fact]
        public void OnlineActivationAndCalPages_FailOnTheLicenceStore()
        {
            HttpStatusCode status;
            Assert.Contains("ClientLicensingException", Get("DPLicenseRegister.aspx?pid=WorkBox", out status));
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("ClientLicensingException", Get("DPManageCals.aspx?pid=WorkBox", out status));
            Assert.Equal(HttpStatusCode.InternalServerError, status);
        }
    }
}
