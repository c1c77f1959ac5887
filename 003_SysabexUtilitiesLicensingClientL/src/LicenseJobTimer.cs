/*
 * A SharePoint timer job. Its Execute runs the base implementation, takes every product name from
 * ClientLicensingTool, and has each product's CAL management object verify its user list.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    public class LicenseJobTimer : SPJobDefinition
    {
        public LicenseJobTimer() { }

        public LicenseJobTimer(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType) :
            base(name, webApplication, server, lockType) { }

        public override void Execute(Guid targetInstanceId)
        {
            base.Execute(targetInstanceId);

            string[] productNames = ClientLicensingTool.GetProductNames();
            ProductLicensingInfo pli;

            // Products are handled in order with no error handling here, so an exception from one
            // product ends the run before later products are checked.
            foreach (string productName in productNames)
            {
                pli = ClientLicensingTool.GetProductLicensingInfo(productName);
                pli.GetCalManagement().VerifyUserListIsCorrect();
            }
        }
    }
}
