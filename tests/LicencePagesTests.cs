using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace Sysabex.Tests
{
    /// <summary>The licence pages, served by the host after it activated the licence feature.</summary>
    public class LicencePagesTests : IClassFixture<LicencePagesTests.Host>
    {
        public class Host : IDisposable
        {
            private readonly Process host;
            internal readonly string Log;

            public Host()
            {
                string folder = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(Stands.Root, "stubs", "farm.xml"), Path.Combine(folder, "farm.xml"));
                host = Stands.Start("SharePointHost.exe", "feature activate " + LicensingTests.LicenceFeature + " then serve", Path.Combine(folder, "farm.xml"), folder);
                Log = host.StandardOutput.ReadLine() + "\n" + host.StandardOutput.ReadLine();
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        new System.Net.Sockets.TcpClient("127.0.0.1", 2013).Close();
                        break;
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            public void Dispose()
            {
                host.Kill();
            }
        }

        private readonly Host served;

        public LicencePagesTests(Host served)
        {
            this.served = served;
        }

        private static string Get(string page, out HttpStatusCode status)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:2013/_admin/" + page);
            request.Timeout = 60000;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    status = response.StatusCode;
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    status = ((HttpWebResponse)ex.Response).StatusCode;
                    return reader.ReadToEnd();
                }
            }
        }

        [Fact]
        public void FeatureActivation_StopsAtTheLicenceStore()
        {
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
