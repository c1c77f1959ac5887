/*
 * Runs as a timer job against one web application and installs the product's file-level
 * configuration on each server it runs on. Under RunWithElevatedPrivileges it copies the product's
 * .resx resource files from the hive Resources folder into App_GlobalResources of every IIS zone.
 * It then rewrites the shared default control-template .ascx, adding an SCP suffix to four quoted
 * control IDs. After that it removes the product assembly's binding entries from the timer service
 * config, outside the elevated block. Each stage wraps its failure in an Exception with its own
 * message, and a failure in the file stage keeps the config stage from running.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Common.SCPJobs
{
    public class ConfigurationApply : SPJobDefinition
    {
        /// <summary>
        /// SharePoint needs a parameterless constructor to rebuild persisted job definitions, so
        /// this one must stay.
        /// </summary>
        public ConfigurationApply() : base() { }

        /// <summary>
        /// Passes a null server and SPJobLockType.None, so no lock is taken and the job runs on
        /// every server hosting the service; each server's local IIS folders and hive files get
        /// updated. The display title equals the job name.
        /// </summary>
        public ConfigurationApply(string name, SPWebApplication webApp)
            : base(name, webApp, null, SPJobLockType.None)
        {
            this.Title = name;
        }

        /// <summary>
        /// targetInstanceId is not used; the target comes from the job's WebApplication property.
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
                        CopyResourceFile(WebApplication);
                    });
                }

                // The delegate runs under the process identity instead of the calling user, which
                // gives it the file-system rights needed for the IIS and hive folders.
                SPSecurity.RunWithElevatedPrivileges(impersonateAppPoolUser);
            }
            catch (Exception e)
            {
                // Keeps the original error as InnerException and names the web application,
                // because one job runs per web application.
                throw new Exception("Error while applying SCP configuration for web application: " + WebApplication.Name, e);
            }

            try
            {
                // Only reached when the file stage succeeded, since any exception above leaves
                // Execute first.
                RemoveReferenceInTimerConfig();
            }
            catch (Exception e)
            {
                throw new Exception("Error while removing library settings from owstimer config", e);
            }
        }

        #region Private Operations
        /// <summary>
        /// Copies resources for every zone before touching the template; the first failed copy
        /// aborts the rest, including the template rewrite.
        /// </summary>
        private void CopyResourceFile(SPWebApplication webApp)
        {
            ////////////////////////////////////////////
            // Get Source Directory for Resource files
            string sourceDir = SPUtility.GetGenericSetupPath("Resources");

            // Copy the translations to all the website directories
            SPIisSettings settings;
            // Each zone (Default, Intranet, Internet and so on) has its own IIS virtual directory,
            // so each gets its own copy. If two zones share one path, the files are copied twice,
            // and overwrite makes the second copy harmless.
            foreach (SPUrlZone key in webApp.IisSettings.Keys)
            {
                settings = webApp.IisSettings[key];
                string targetDir = Path.Combine(settings.Path.ToString(), "App_GlobalResources");
                // The pattern matches the neutral file and its culture variants alike, for example
                // Name.resx and Name.de-DE.resx. The list is re-read for every zone but is
                // identical each time.
                string[] sourceFiles = System.IO.Directory.GetFiles(sourceDir, "Sysabex.SharePointColumnProtectorPro*.resx");

                foreach (string sourceFilePath in sourceFiles)
                {
                    try
                    {
                        string sourceFileName = Path.GetFileName(sourceFilePath);
                        // Overwrite set to true means a rerun replaces earlier copies instead of
                        // failing with an IOException.
                        File.Copy(sourceFilePath, Path.Combine(targetDir, sourceFileName), true);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Could not copy resource file {0} to directory {1}. ", sourceFilePath, targetDir), ex);
                    }
                }
            }
            ////////////////////////////////////////////
            // Disable standard form templates
            try
            {
                // The template lives in the shared hive rather than per zone, so it is rewritten
                // once per run whatever the zone count. If the file is missing, this step is
                // skipped silently.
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
                    // The surrounding quotes limit matches to whole quoted IDs, which makes the
                    // step repeatable. "ListForm" becomes "ListFormSCP" on the first run, and on a
                    // second run "ListFormSCP" no longer contains "ListForm" followed by a closing
                    // quote, so no ListFormSCPSCP appears.
                    content = content.Replace("\"ListForm\"", "\"ListFormSCP\"");
                    content = content.Replace("\"DocumentLibraryFormCore\"", "\"DocumentLibraryFormCoreSCP\"");
                    content = content.Replace("\"FileFormFields\"", "\"FileFormFieldsSCP\"");
                    content = content.Replace("\"ViewSelector\"", "\"ViewSelectorSCP\"");
                    // FileMode.Create truncates the file, so the new text replaces the old
                    // completely even when it is shorter.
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
                throw new Exception("Unexpected error occurred during disabling SCP control templates. Could not disable SCP standard control tempaltes", ex);
            }
        }

        /// <summary>
        /// Reads the config from the fixed 14 hive BIN folder under Common Program Files; when that
        /// file is absent there is nothing to clean.
        /// </summary>
        private static void RemoveReferenceInTimerConfig()
        {
            string basePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string timerConfigPath = basePath + "\\Microsoft Shared\\web server extensions\\14\\BIN\\OWSTIMER.EXE.CONFIG";

            if (!File.Exists(timerConfigPath))
            {
                return;
            }

            string config = File.ReadAllText(timerConfigPath);
            XmlDocument doc = new XmlDocument();
            // Malformed XML makes LoadXml throw, and Execute wraps that in its timer-config error.
            doc.LoadXml(config);
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            // assemblyBinding and its children sit in the asm.v1 namespace, so the XPath needs a
            // prefix bound to it; unprefixed names would match nothing.
            nsMgr.AddNamespace("a", "urn:schemas-microsoft-com:asm.v1");

            // Finds every product-assembly identity in every assemblyBinding block under runtime;
            // any other assembly's entries are left alone.
            XmlNodeList nodes = doc.SelectNodes("/configuration/runtime/a:assemblyBinding/a:dependentAssembly/a:assemblyIdentity[@name='Sysabex.SharePointColumnProtectorPro']", nsMgr);

            if (nodes == null || nodes.Count == 0)
            {
                return;
            }

            foreach (XmlNode node in nodes)
            {
                // Removing the parent dependentAssembly drops the identity together with all its
                // sibling elements in one step.
                XmlNode dependentAssemblyNode = node.ParentNode;
                XmlNode assemblyBindingNode = dependentAssemblyNode.ParentNode;
                assemblyBindingNode.RemoveChild(dependentAssemblyNode);
            }

            // Only reached when at least one entry was removed. The file is rewritten from
            // OuterXml, so its original indentation is not kept.
            File.WriteAllText(timerConfigPath, doc.OuterXml);
        }
        #endregion
    }
}
