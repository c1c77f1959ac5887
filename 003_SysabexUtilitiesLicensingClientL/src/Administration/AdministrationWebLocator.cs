/*
 * Returns the root web of the first site collection in the farm's central administration web
 * application. When the current user lacks full permissions there, the web is opened under the
 * system account instead. The caller receives an open SPWeb, and in the elevated case its SPSite
 * is left open along with it.
 */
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
                SPSite adminSite = sites[0];
                // FullMask is the complete permission set, so this branch only runs for users who
                // hold every right on the administration root web.
                if (adminSite.RootWeb.DoesUserHavePermissions(SPBasePermissions.FullMask))
                {
                    rootWeb = adminSite.RootWeb;
                }
                else
                {
                    var adminSiteId = adminSite.ID;
                    adminSite.Dispose();
                    SPSecurity.CodeToRunElevated secureCode = delegate
                    {
                        var sitesId = adminSiteId;
                        // Inside a request, the system account token comes from the context site;
                        // without a context, the administration site itself supplies it.
                        if (SPContext.Current != null)
                        {
                            sitesId = SPContext.Current.Site.ID;
                        }
                        using (var site = new SPSite(sitesId))
                        {
                            var userToken = site.SystemAccount.UserToken;
                            var elevatedSite = new SPSite(adminSiteId, userToken);
                            rootWeb = elevatedSite.OpenWeb();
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
