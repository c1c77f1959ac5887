using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
    /// <summary>
    /// This additional terms class checks the count of actual SharePoint server against the number of licensed servers.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class ServerManagement
    {
        /// <summary>
        /// Counted once per application domain by the static constructor. Servers added to the farm
        /// later are seen only after the domain restarts.
        /// </summary>
        public static readonly int Servers;
        private ProductLicensingInfo pli;

        /// <summary>
        /// A List that contains all products whose administrators were notified.
        /// </summary>
        /// <remarks>
        /// Notifies the administrators only one time per product per application domain.
        /// </remarks>
        private static List<string> actualNotified;

        /// <summary>
        /// Initializes the <see cref="ServerManagement"/> class.
        /// </summary>
        static ServerManagement()
        {
            ServerManagement.actualNotified = new List<string>();
            // If this throws, for example when no local farm is reachable, every later use of the
            // type fails with TypeInitializationException in this domain.
            Servers = CountServer();
        }

        /// <summary>
        /// Counts the server.
        /// </summary>
        /// <returns></returns>
        private static int CountServer()
        {
            var parent = SPFarm.Local;
            int servers = 0;

            foreach (SPServer server in parent.Servers)
            {
                // Only web front ends and single-server installs count toward the FEW limit.
                // Servers in other roles are not counted.
                if (server.Role == SPServerRole.WebFrontEnd || server.Role == SPServerRole.SingleServer)
                {
                    servers++;
                }
            }

            return servers;
        }

        public ServerManagement(ProductLicensingInfo pli)
        {
            this.pli = pli;
        }

        /// <summary>
        /// Checks this instance.
        /// </summary>
        public bool Check()
        {
            // A negative FEWs value means unlimited, so no server count is checked.
            if (this.pli.LicenseAttributes.FEWs < 0)
            {
                return true;
            }
            // count actual servers
            var actualServers = ServerManagement.Servers;

            // check
            if (this.pli.LicenseAttributes.FEWs < actualServers)
            {
                // set up mail
                var subject = LocalizationHelper.GetLocalizedString("clientlicensing_servermanagement_mailsubject");
                // The mail body template takes the product name as its {0} argument.
                var body = string.Format(LocalizationHelper.GetLocalizedString("clientlicensing_servermanagement_mailbody"), this.pli.ProductName);

                // send mail and add to notified list
                if (!ServerManagement.actualNotified.Contains(this.pli.ProductName))
                {
                    AdminMailer.SendToAdministrator(subject, body);
                    ServerManagement.actualNotified.Add(this.pli.ProductName);
                }

                // The check keeps returning false while over the limit. Only the mail is limited
                // to once per product.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the actual servers exceed the licensed servers.
        /// </summary>
        public bool ServerExceeded(out int actualServers, out int allServers)
        {
            if (this.pli.LicenseAttributes.FEWs < 0)
            {
                actualServers = 0;
                allServers = 0;
                return true;
            }
            else
            {
                // count actual servers
                actualServers = ServerManagement.Servers;
                // True when more servers are counted than licensed. Equal counts pass: FEWs 2 with
                // 3 counted servers returns true, and with 2 it returns false.
                allServers = this.pli.LicenseAttributes.FEWs;

                // check
                if (actualServers > allServers)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
