using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Utilities.Licensing.ClientLicensing.Administration
{
    internal class AdministrationWebLocator
    {
        // methods
        public static SPWeb GetAdministrationWeb()
        {
            SPSiteCollection sites = SPAdministrationWebApplication.GetInstanceLocalToFarm(SPFarm.Local).Sites;
            SPWeb rootWeb = null;
            if (sites.Count > 0)
            {
                if (sites[0].RootWeb.DoesUserHavePermissions(SPBasePermissions.FullMask))
                {
                    rootWeb = sites[0].RootWeb;
                }
                else
                {
                    SPSecurity.CodeToRunElevated secureCode = delegate
                    {
                        var sitesId = sites[0].ID;
                        if (SPContext.Current != null)
                        {
                            sitesId = SPContext.Current.Site.ID;
                        }
                        using (var site = new SPSite(sitesId))
                        {
                            var userToken = site.SystemAccount.UserToken;
                            using (var elevatedSite = new SPSite(sites[0].ID, userToken))
                            {
                                rootWeb = elevatedSite.OpenWeb();
                            }
                        }
                    };
                    SPSecurity.RunWithElevatedPrivileges(secureCode);
                }
                if (rootWeb == null)
                {
                    throw new Exception("Cannot get access to the administration root web.");
                }
                return rootWeb;
            }
            throw new Exception("Cannot get access to the administration site collection.");
        }
    }
}
