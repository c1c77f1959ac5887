/*
 * Runs as a timer job against one web application and undoes on each server what the apply job set
 * up. Under RunWithElevatedPrivileges it deletes the product's .resx files from
 * App_GlobalResources of every IIS zone. It then reverts the SCP-suffixed control IDs in the
 * shared default control template. Afterwards, outside the elevated block, it strips the product
 * assembly's binding entries from the timer service config. As in the apply job, each stage wraps
 * its failure in a labelled Exception, and a failure in the file stage skips the config stage.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Common.SCPJobs
{
    public class ConfigurationRetract : SPJobDefinition
    {
        /// <summary>
        /// A parameterless constructor is required for SharePoint to deserialize the persisted job,
        /// so keep it.
        /// </summary>
        public ConfigurationRetract() : base() { }

        /// <summary>
        /// The null server and SPJobLockType.None make the job run on every server hosting the
        /// service, so each machine's local files are cleaned.
        /// </summary>
        public ConfigurationRetract(string name, SPWebApplication webApp)
            : base(name, webApp, null, SPJobLockType.None)
        {
            this.Title = name;
        }

        /// <summary>
        /// targetInstanceId goes unused; the web application to clean comes from the job's
        /// WebApplication property.
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            SPSecurity.CodeToRunElevated impersonateAppPoolUser = null;
            
            try
            {
                if (impersonateAppPoolUser == null)
                {
                    impersonateAppPoolUser = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        RemoveResourceFile(WebApplication);
                    });
                }

                // The delegate runs under the process identity, which needs delete rights in the
                // IIS virtual directories and write rights in the hive.
                SPSecurity.RunWithElevatedPrivileges(impersonateAppPoolUser);
            }
            catch (Exception e)
            {
                throw new Exception("Error while retracting SCP configuration for web application: " + WebApplication.Name, e);
            }

            try
            {
                // Skipped when the file stage threw, because that exception has already left
                // Execute.
                RemoveReferenceInTimerConfig();
            }
            catch (Exception e)
            {
                throw new Exception("Error while removing library settings from owstimer config", e);
            }
        }

        #region Private Operations
        /// <summary>
        /// Removes resources per zone first; a failed delete stops the remaining deletes and the
        /// template restore.
        /// </summary>
        private void RemoveResourceFile(SPWebApplication webApp)
        {
            SPIisSettings settings;
            foreach (SPUrlZone key in webApp.IisSettings.Keys)
            {
                settings = webApp.IisSettings[key];
                string destinationDir = Path.Combine(settings.Path.ToString(), "App_GlobalResources");
                // Lists the target folder itself, so it deletes only files that are actually
                // present. If App_GlobalResources is missing, GetFiles throws outside the per-file
                // try and the job fails through Execute's wrapper.
                string[] sourceFiles = System.IO.Directory.GetFiles(destinationDir, "Sysabex.SharePointColumnProtectorPro*.resx");

                foreach (string file in sourceFiles)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        // The existence check covers zones sharing one folder: an earlier zone may
                        // already have deleted the file between listing and delete.
                        if (fileInfo.Exists)
                        {
                            fileInfo.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unexpected error occurred during feature activation. Could not delete resource file '" + file + "' from directory " + destinationDir, ex);
                    }
                }
            }
            ////////////////////////////////////////////
            // Enable standard form templates
            try
            {
                // The shared template is restored once per run; a missing file skips this step
                // without error.
                string sourcePath = SPUtility.GetGenericSetupPath("Template");
                sourcePath = Path.Combine(sourcePath, "CONTROLTEMPLATES", "Sysabex_SCP_DefaultTemplates.ascx");
                if (File.Exists(sourcePath))
                {
                    string content = string.Empty;
                    using (FileStream fs = File.OpenRead(sourcePath))
                    {
                        var reader = new StreamReader(fs);
                        content = reader.ReadToEnd();
                        reader.Close();
                    }
                    // Each replacement is the exact inverse of the apply job's. Apply followed by
                    // retract returns "ListForm" and the other three IDs to their original text,
                    // as long as the file held no SCP-suffixed IDs beforehand.
                    content = content.Replace("\"ListFormSCP\"", "\"ListForm\"");
                    content = content.Replace("\"DocumentLibraryFormCoreSCP\"", "\"DocumentLibraryFormCore\"");
                    content = content.Replace("\"FileFormFieldsSCP\"", "\"FileFormFields\"");
                    content = content.Replace("\"ViewSelectorSCP\"", "\"ViewSelector\"");
                    // FileMode.Create truncates first, so the now-shorter text leaves no trailing
                    // bytes from the longer version.
                    using (FileStream fs = new FileStream(sourcePath, FileMode.Create, FileAccess.Write))
                    {
                        var sw = new StreamWriter(fs);
                        sw.Write(content);
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unexpected error occurred during enabling SCP control templates. Could not enable SCP control tempaltes", ex);
            }
        }


        /// <summary>
        /// Same removal as in ConfigurationApply, using the same "14" hive folder.
        /// </summary>
        private static void RemoveReferenceInTimerConfig()
        {
            string basePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string timerConfigPath = basePath + "\\Microsoft Shared\\web server extensions\\14\\BIN\\OWSTIMER.EXE.CONFIG";

            // A missing config file means there is nothing to remove, so the method returns
            // quietly.
            if (!File.Exists(timerConfigPath))
            {
                return;
            }

            string config = File.ReadAllText(timerConfigPath);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(config);
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            // The prefix must map to the asm.v1 namespace, or the assemblyBinding elements will
            // not match.
            nsMgr.AddNamespace("a", "urn:schemas-microsoft-com:asm.v1");

            XmlNodeList nodes = doc.SelectNodes("/configuration/runtime/a:assemblyBinding/a:dependentAssembly/a:assemblyIdentity[@name='Sysabex.SharePointColumnProtectorPro']", nsMgr);

            // Returning early here keeps the file untouched when no entry exists, so it is
            // rewritten only after an actual removal.
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }

            foreach (XmlNode node in nodes)
            {
                XmlNode dependentAssemblyNode = node.ParentNode;
                XmlNode assemblyBindingNode = dependentAssemblyNode.ParentNode;
                // Removes the whole dependentAssembly element, taking the identity and all its
                // sibling elements with it.
                assemblyBindingNode.RemoveChild(dependentAssemblyNode);
            }

            // The document is saved from OuterXml, which drops the original indentation.
            File.WriteAllText(timerConfigPath, doc.OuterXml);
        }

        #endregion
    }
}
