/*
 * Reacts to feature lifecycle events for a site-collection feature, since Parent is cast to
 * SPSite. On activation it walks every web and list of the site collection under elevation and
 * either attaches or detaches the product's alerts, depending on whether ContentTypeManager
 * reports SCP as on for that list. On deactivation it detaches alerts on every list. Installing
 * replaces the bodies of the hive's Lists.asmx and Views.asmx with directives pointing at the
 * product's own service classes, keeping a one-time backup. Uninstalling writes the stock
 * directives back and deletes the backups; install and uninstall errors are logged, not thrown.
 */
using System;
using System.Security.Permissions;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.Common;

namespace Sysabex.SharePointColumnProtectorPro.Features
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    public class SCPReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Each receiver instance creates its own logger, tagged with the receiver's class name.
        /// </summary>
        SCPLogger logger = new SCPLogger("SCPReceiver");

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Use this code if you want to run the method for the site collection on which feature has been activated.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The cast assumes Site scope; if the feature were scoped differently, this would
                // throw InvalidCastException.
                logger.Verbose("Start to activate SCP Feature on the Site Collection under URL:'{0}'", ((SPSite)properties.Feature.Parent).Url);
                // Reopening the site by ID inside the elevated delegate gives an SPSite carrying
                // the elevated token. The Parent object would keep the activating user's rights.
                using (SPSite site = new SPSite(((SPSite)properties.Feature.Parent).ID))
                {
                    site.AllowUnsafeUpdates = true;
                    // AllWebs hands out a new SPWeb each time, which is why every web is disposed
                    // at the end of its iteration.
                    foreach (SPWeb web in site.AllWebs)
                    {
                        web.AllowUnsafeUpdates = true;
                        foreach (SPList list in web.Lists)
                        {
                            ContentTypeManager manager = new ContentTypeManager(web, list.ID);
                            if (manager.IsScpOn(false))
                            {
                                logger.Verbose("IsScpOn = true -> TryToAttachAlerts");
                                manager.TryToAttachAlerts(web);
                            }
                            else
                            {
                                logger.Verbose("IsScpOn = false -> TryToDettachAlerts");
                                manager.TryToDettachAlerts(web);
                            }
                        }
                        // Unsafe updates are switched back off before dispose, so each web is left
                        // with the flag reset.
                        web.AllowUnsafeUpdates = false;
                        web.Dispose();
                    }
                    site.AllowUnsafeUpdates = false;
                }
                logger.Verbose("Feature activation end");
            });
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Use this code if you want to run the method for the site collection on which feature has been deactivated.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                logger.Verbose("Start to deactivate SCP Feature on the Site Collection under URL:'{0}'", ((SPSite)properties.Feature.Parent).Url);
                using (SPSite site = new SPSite(((SPSite)properties.Feature.Parent).ID))
                {
                    site.AllowUnsafeUpdates = true;
                    foreach (SPWeb web in site.AllWebs)
                    {
                        web.AllowUnsafeUpdates = true;
                        foreach (SPList list in web.Lists)
                        {
                            ContentTypeManager manager = new ContentTypeManager(web, list.ID);
                            // Detaches alerts on every list, whatever its SCP state, so
                            // deactivation leaves no list with the product's alerts attached.
                            manager.TryToDettachAlerts(web);
                        }
                        web.AllowUnsafeUpdates = false;
                        web.Dispose();
                    }
                    site.AllowUnsafeUpdates = false;
                }
                logger.Verbose("Feature deactivation end");
            });
        }


        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            // Backs up the stock Lists.asmx and Views.asmx files, then overwrites them with
            // directives for the product's service classes.
            InsertReferencesInWebAPP();
        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // Writes the stock Lists.asmx and Views.asmx directives back, then deletes the backup
            // files.
            RemoveReferencesInWebApp();
        }

        #region Private Operation
        /// <summary>
        /// ISAPI is the hive folder served as _vti_bin, so the asmx files below are shared by every
        /// web application on the server. All paths are computed once, when the type is
        /// initialised.
        /// </summary>
        private static readonly string WebRootDir = SPUtility.GetGenericSetupPath("ISAPI");
        private static readonly string activeFile = Path.Combine(WebRootDir, "Lists.asmx");
        private static readonly string backupFile = Path.Combine(WebRootDir, "Lists.asmx.backup");
        /// <summary>
        /// The class is assembly-qualified, so the strong-named product assembly must be resolvable
        /// whenever _vti_bin/Lists.asmx is called.
        /// </summary>
        private static readonly string stsBodyLists = "<%@ WebService Language=\"c#\" Class=\"Sysabex.SharePointColumnProtectorPro.Business.Lists, Sysabex.SharePointColumnProtectorPro, Version=1.1.0.0, Culture=neutral, PublicKeyToken=cb05a05b6cc829ce\" %>";
        /// <summary>
        /// Stock directive written back on uninstall; its service class lives in the stssoap
        /// assembly.
        /// </summary>
        private static readonly string defaultBodyLists = "<%@ WebService Language=\"c#\" Class=\"Microsoft.SharePoint.SoapServer.Lists,stssoap\" %>";

        private static readonly string activeFileViews = Path.Combine(WebRootDir, "Views.asmx");
        private static readonly string backupFileViews = Path.Combine(WebRootDir, "Views.asmx.backup");
        private static readonly string stsBodyViews = "<%@ WebService Language=\"c#\" Class=\"Sysabex.SharePointColumnProtectorPro.Business.Views, Sysabex.SharePointColumnProtectorPro, Version=1.1.0.0, Culture=neutral, PublicKeyToken=cb05a05b6cc829ce\" %>";
        private static readonly string defaultBodyViews = "<%@ WebService Language=\"c#\" Class=\"Microsoft.SharePoint.SoapServer.Views,stssoap\" %>";

        private void InsertReferencesInWebAPP()
        {
            try
            {
                // The backup is taken only once, so a second install cannot overwrite the stock
                // backup with the already-replaced file.
                if (!File.Exists(backupFile))
                {
                    File.Copy(activeFile, backupFile, true);
                }
                System.IO.File.WriteAllText(activeFile, stsBodyLists);

                if (!File.Exists(backupFileViews))
                {
                    File.Copy(activeFileViews, backupFileViews, true);
                }
                System.IO.File.WriteAllText(activeFileViews, stsBodyViews);
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so installation continues. The message
                // names the Lists paths even when the Views step failed.
                logger.Unexpected("Could not copy file {0} to directory {1}", ex, activeFile, backupFile);
            }
        }

        private void RemoveReferencesInWebApp()
        {
            try
            {
                // Restores from the hard-coded stock body rather than from the backup. The backup
                // is deleted only after this write succeeds, so a failed write leaves it in place.
                System.IO.File.WriteAllText(activeFile, defaultBodyLists);

                if (File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }

                System.IO.File.WriteAllText(activeFileViews, defaultBodyViews);

                if (File.Exists(backupFileViews))
                {
                    File.Delete(backupFileViews);
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the error, so uninstalling proceeds even if files stay behind.
                logger.Unexpected("Could not delete file from directory {0}", ex, backupFile);
            }
        }
        #endregion
    }
}
