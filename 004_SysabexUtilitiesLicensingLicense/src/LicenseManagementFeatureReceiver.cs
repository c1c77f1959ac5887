/*
 * Sets up and tears down the license management support on the farm's Central Administration web
 * application. Activation copies the licensing .resx files from the SharePoint setup Resources
 * folder into App_GlobalResources of each IIS zone path, and applies application content when the
 * local administration instance is online. It then creates a hidden global variables list,
 * installs the license job timer and verifies every product's CAL user list. Deactivation deletes
 * those resource files and uninstalls the job timer, leaving the list in place.
 * ensureGlobalStorage relies on listWithGlobalStorageExists and getListTemplate so the list is
 * created only when absent.
 */
using Sysabex.Utilities.Licensing.ClientLicensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.IO;
using System.Security.Principal;
using System.Collections.Generic;


namespace Sysabex.Utilities.Licensing.LicenseManagement
{
   /// <summary>
   /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
   /// </summary>
   public class LicenseManagementFeatureReceiver : SPFeatureReceiver
   {
      /// <summary>
      /// Internal list name; it becomes the URL folder that listWithGlobalStorageExists matches,
      /// while GST_TITLE replaces the visible title.
      /// </summary>
      const string GST_NAME = "SysabexGlobalVariables";
      const string GST_TITLE = "Sysabex Global Variables";
      const string GST_DESCRIPTION = "List with global variables for Sysabex products. PLEASE DO NOT REMOVE OR CHANGE CONTENT OF THIS LIST IN ANY WAY.";
      /// <summary>
      /// Internal name of the SharePoint Custom List template.
      /// </summary>
      const string LISTTEMPLATE_NAME = "custlist";
      const string LISTFIELD_NAME = "Variable";
      const string LISTFIELD_VALUE = "Value";

      public override void FeatureActivated(SPFeatureReceiverProperties properties)
      {
         // Copy resources for all web apps
         string sourcePath = Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath("Resources");
         // IisSettings has one entry per zone, and each zone can have its own IIS folder, so the
         // files are copied into every one.
         foreach(var pair in Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local.IisSettings)
         {
            // Get path to web app resources
            string globalResourcesPath = Path.Combine(pair.Value.Path.FullName, "App_GlobalResources");
            string[] resourceFiles = Directory.GetFiles(sourcePath, "Sysabex.Utilities.Licensing.LicenseManagement*.resx");
            foreach (string resourceFile in resourceFiles)
            {
               // Copy all localized resources to External application site's path
               string fileName = Path.GetFileName(resourceFile);
               // Overwrite is true, so activating again replaces earlier copies instead of
               // failing.
               System.IO.File.Copy(resourceFile, Path.Combine(globalResourcesPath, fileName), true);
            }
         }

         SPServiceInstance adminInstance = SPWebServiceInstance.LocalAdministration;
         // Content is applied only when the local administration instance exists and is online;
         // otherwise this step is skipped.
         if (adminInstance != null && adminInstance.Status == SPObjectStatus.Online)
         {
            SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
         }

         // The result is ignored; activation continues whether or not the list was created now.
         ensureGlobalStorage();

         SPWebApplication ea = SPAdministrationWebApplication.Local;

         LicenseJobTimerControler.Install(ea);

         // Runs after the timer is installed and checks each product's user list.
         foreach (string productName in ClientLicensingTool.GetProductNames())
         {
            ProductLicensingInfo plInfo = ClientLicensingTool.GetProductLicensingInfo(productName);
            plInfo.GetCalManagement().VerifyUserListIsCorrect();
         }
      }


      public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
      {
         foreach(var pair in Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local.IisSettings)
         {
            // Get path to web app resources
            string globalResourcesPath = Path.Combine(pair.Value.Path.FullName, "App_GlobalResources");
            // Directory.GetFiles throws if App_GlobalResources does not exist in a zone folder,
            // which ends deactivation before the timer is uninstalled.
            string[] resourceFiles = Directory.GetFiles(globalResourcesPath, "Sysabex.Utilities.Licensing.LicenseManagement*.resx");
            foreach (string resourceFile in resourceFiles)
            {
               FileInfo fi = new FileInfo(resourceFile);
               // Skips files already removed between listing and deletion.
               if (fi.Exists)
               {
                  fi.Delete();
               }
            }
         }

         SPWebApplication ea = SPAdministrationWebApplication.Local;

         LicenseJobTimerControler.Uninstall(ea);
      }


      public override void FeatureInstalled(SPFeatureReceiverProperties properties)
      {
      }


      public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
      {
      }


      /// <summary>
      /// Returns true only when the list was created and its permissions were granted. It returns
      /// false if the list already exists, there is no site collection, the template is missing, or
      /// a permission step threw; in that last case the list remains.
      /// </summary>
      private bool ensureGlobalStorage()
      {
         bool wasCreated = false;

         SPWebApplication wa = SPAdministrationWebApplication.GetInstanceLocalToFarm(SPFarm.Local);

         SPSiteCollection sites = wa.Sites;
         if (sites.Count > 0)
         {
            // Storage lives on the root web of the first site collection only.
            SPWeb rootWeb = sites[0].RootWeb;
            if (!listWithGlobalStorageExists(GST_NAME, rootWeb))
            {
               SPListTemplate listTemplate = getListTemplate(LISTTEMPLATE_NAME, rootWeb);
               if (listTemplate != null)
               {
                  rootWeb.AllowUnsafeUpdates = true;
                  Guid id = rootWeb.Lists.Add(GST_NAME, GST_DESCRIPTION, listTemplate);
                  // Lists.Add returns the new list's id, and the list is fetched through it for
                  // configuration.
                  if (id != Guid.Empty)
                  {
                     SPList list = rootWeb.Lists[id];
                     list.Title = GST_TITLE;
                     list.Hidden = true;
                     // "Variable" is a required single-line text field; "Value" is an optional
                     // multi-line note.
                     list.Fields.Add(LISTFIELD_NAME, SPFieldType.Text, true);
                     list.Fields.Add(LISTFIELD_VALUE, SPFieldType.Note, false);
                     list.Update();

                     try
                     {
                        if (!list.HasUniqueRoleAssignments)
                        {
                           // Passing true copies the inherited assignments before breaking. The
                           // unsafe-updates flag is set again afterwards because breaking
                           // inheritance can reset it.
                           list.BreakRoleInheritance(true);
                           rootWeb.AllowUnsafeUpdates = true;
                        }

                        // Resolves the local WSS_WPG security group and gives it the Administrator
                        // (Full Control) role on this list.
                        SPPrincipalInfo principalInfo = Microsoft.SharePoint.Utilities.SPUtility.ResolveWindowsPrincipal(sites.WebApplication, "WSS_WPG", SPPrincipalType.SecurityGroup, false);
                        SPRoleDefinitionCollection roleDef = rootWeb.RoleDefinitions;
                        SPRoleAssignment roleAssignment = new SPRoleAssignment(principalInfo.LoginName, principalInfo.Email, principalInfo.DisplayName, string.Empty);
                        SPRoleDefinitionBindingCollection roleDefinitionBindings = roleAssignment.RoleDefinitionBindings;
                        roleDefinitionBindings.Add(roleDef.GetByType(SPRoleType.Administrator));
                        list.RoleAssignments.Add(roleAssignment);
                        list.Update();


                        // Set only after every permission step; exceptions in this block are
                        // swallowed, leaving wasCreated false.
                        wasCreated = true;
                     }
                     catch (Exception)
                     {
                     }
                  }

                  // Turns unsafe updates off again whether or not the list id was valid.
                  rootWeb.AllowUnsafeUpdates = false;
               }
            }
         }

         return wasCreated;
      }


      /// <summary>
      /// Matches by the folder segment of the default view URL, not by title, because the title is
      /// changed after creation. For ".../Lists/SysabexGlobalVariables/AllItems.aspx" the
      /// second-to-last segment is "SysabexGlobalVariables". Any error gives false.
      /// </summary>
      private bool listWithGlobalStorageExists(String listName, SPWeb spWeb)
      {
         bool found = false;
         
         try
         {
            foreach(SPList list in spWeb.Lists)
            {
               string[] s = list.DefaultViewUrl.Split(new char[] { '/' });
               // The length check keeps a URL with no '/' from indexing s[-1].
               if (s.Length > 1)
               {
                  if (s[s.Length - 2] == listName)
                  {
                     found = true;
                     break;
                  }
               }
            }
         }
         catch{ }

         return found;
      }

      
      /// <summary>
      /// Returns the first template whose InternalName matches exactly, or null, which makes
      /// ensureGlobalStorage skip creation.
      /// </summary>
      private SPListTemplate getListTemplate(string templateName, SPWeb spWeb)
      {
         SPListTemplate foundTemplate = null;

         SPListTemplateCollection collTemplates = spWeb.ListTemplates;
         foreach (SPListTemplate st in collTemplates)
         {
            if (st.InternalName == templateName)
            {
               foundTemplate = st;
               break;
            }
         }

         return foundTemplate;
      }
   }
}
