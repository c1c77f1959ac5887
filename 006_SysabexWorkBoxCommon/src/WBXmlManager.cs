/*
 * Reads a workflow file by name from the "WorkBoxWorkflows" folder of the current web, running
 * with elevated privileges. It turns the text into XML by cutting a fixed eight-character prefix
 * and rewriting quotes and escaped angle brackets. Callers check Load's result and then read the
 * public xmlToParse field.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using System.Text;

namespace Sysabex.WorkBox.Common
{
    public sealed class WBXmlManager
    {
        /// <summary>
        /// workflowID is recorded before the attempt, so it is set even when Load returns false.
        /// Any failure returns false, such as a missing context, folder or file, or content shorter
        /// than 8 characters.
        /// </summary>
        public bool Load(string _workflowID)
        {
            SPSecurity.CodeToRunElevated codeToRunElevated = null;
            workflowID = _workflowID;
            try
            {
                if (null == codeToRunElevated)
                {
                    codeToRunElevated = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        // The site and web are reopened by ID inside the elevated delegate so they
                        // carry the elevated account's rights.
                        using (SPSite sPSite = new SPSite(SPContext.Current.Site.ID))
                        {
                            sPSite.AllowUnsafeUpdates = true;
                            using (SPWeb sPWeb = sPSite.AllWebs[SPContext.Current.Web.ID])
                            {
                                sPWeb.AllowUnsafeUpdates = true;
                                xmlToParse = GetDataFromSPFile(sPWeb.Folders["WorkBoxWorkflows"].Files[_workflowID]);
                                sPWeb.AllowUnsafeUpdates = false;
                            }
                            sPSite.AllowUnsafeUpdates = false;
                        }
                    }
                    );
                }
                SPSecurity.RunWithElevatedPrivileges(codeToRunElevated);
                // Drops the first eight characters: "abcdefgh<a/>" becomes "<a/>".
                xmlToParse = xmlToParse.Substring(8);
                // Every single quote becomes a double quote, including any inside values; of the
                // entities, only &lt; and &gt; are decoded.
                xmlToParse = xmlToParse.Replace("'", "\"");
                xmlToParse = xmlToParse.Replace("&lt;", "<");
                xmlToParse = xmlToParse.Replace("&gt;", ">");
            }
#pragma warning disable 0168
            catch
#pragma warning restore 0168
            {
                return false;
            }
            return true;
        }
        public string workflowID;
        public string xmlToParse = String.Empty;

        private string GetDataFromSPFile(SPFile file)
        {
            byte[] data = file.OpenBinary();
            // Decodes as UTF-8 and strips a leading byte-order-mark character, so Substring(8)
            // counts from the real content.
            return System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        }
    }
}
