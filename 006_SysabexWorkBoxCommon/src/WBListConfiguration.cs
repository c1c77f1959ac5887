/*
 * Reads and writes a per-list XML file that stores a global forms switch, display and edit form
 * URLs with their own switches for each content type, and the login or group names allowed to
 * administer. LoadConfiguration finds or creates the file in the list's root folder, keeps the
 * SPFile, and fills WorkBoxForms and AdministrationPermissions. SaveConfiguration rebuilds the XML
 * from those members and writes it back to that same file, so it must run after LoadConfiguration.
 * The forms list can be realigned with a list's current content types, and the permissions object
 * checks the current user against the allowed names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Sysabex.WorkBox.Common
{
    public sealed class WBListConfiguration
    {
        SPList list;
        /// <summary>
        /// Set only by LoadConfiguration and reused by SaveConfiguration; before a load it is null.
        /// </summary>
        SPFile file;

        public WorkBoxFormsList WorkBoxForms;
        public WBAdministrationPermissions AdministrationPermissions;

        public WBListConfiguration()
        {
            this.WorkBoxForms = new WorkBoxFormsList();
            this.AdministrationPermissions = new WBAdministrationPermissions();
        }
        
        /// <summary>
        /// Load configuration from WorkBoxListConfiguration.xml in List
        /// </summary>
        /// <param name="listID">List ID</param>
        public void LoadConfiguration(Guid listID)
        {
            // Resolves the list through the current request's web, so this needs a SharePoint
            // request context.
            SPWeb web = SPContext.Current.Web;
            list = web.Lists[listID];

            // Any exception from the lookup is swallowed, so a missing file falls through to the
            // creation step below.
            try
            {
                file = list.RootFolder.Files["WorkBoxListConfiguration.xml"];
            }
            catch { }

            if ((file == null) || (file.Exists == false))
            {
                // Unsafe updates are enabled only around the write that creates the default file
                // and switched off right after.
                web.AllowUnsafeUpdates = true;
                file = list.RootFolder.Files.Add("WorkBoxListConfiguration.xml", System.Text.Encoding.UTF8.GetBytes(GetEmptyXmlDocument()));
                web.AllowUnsafeUpdates = false;
            }
            int cnt = 0;
            // The whole file is read into memory and decoded as UTF-8, matching the encoding
            // SaveConfiguration writes with.
            string xmlContent = System.Text.Encoding.UTF8.GetString(file.OpenBinary());
            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xml.XmlResolver = null;
            xml.LoadXml(xmlContent);

            // WorkBoxForms
            XmlNode wbformsNode = xml.SelectSingleNode("/WorkBoxListConfiguration/WorkBoxForms");
            // The WorkBoxForms node and its Enabled attribute are required; if either is missing,
            // this line throws.
            string WorkBoxFormsEnabled = wbformsNode.Attributes["Enabled"].InnerText.ToString();
            // TryParse ignores case, so "True" or "false" both parse; any other text leaves
            // Enabled false.
            bool.TryParse(WorkBoxFormsEnabled, out this.WorkBoxForms.Enabled);
            XmlNodeList formsXmlNodeList = wbformsNode.SelectNodes("./Form");
            for (cnt = 0; cnt < formsXmlNodeList.Count; cnt++)
            {
                XmlNode xmlNode = formsXmlNodeList[cnt];
                // Each Form element must carry all five attributes, or reading the missing one
                // throws.
                string contentTypeId = xmlNode.Attributes["ContentTypeId"].InnerText.ToString();
                string displayFormUrl = xmlNode.Attributes["DisplayFormUrl"].InnerText.ToString();
                string editFormUrl = xmlNode.Attributes["EditFormUrl"].InnerText.ToString();
                string displayEnabled = xmlNode.Attributes["DisplayEnabled"].InnerText.ToString();
                string editEnabled = xmlNode.Attributes["EditEnabled"].InnerText.ToString();

                bool displayEnabledBool = false;
                bool editEnabledBool = false;

                bool.TryParse(displayEnabled, out displayEnabledBool);
                bool.TryParse(editEnabled, out editEnabledBool);

                // Entries are appended in document order to whatever the list already holds.
                this.WorkBoxForms.AddWorkBoxForm(contentTypeId, displayFormUrl, editFormUrl, displayEnabledBool, editEnabledBool);
            }

            // AdministrationPermissions
            XmlNodeList AdmPermsXmlNodeList = xml.SelectNodes("/WorkBoxListConfiguration/AdministrationPermissions/Allow");
            for (cnt = 0; cnt < AdmPermsXmlNodeList.Count; cnt++)
            {
                XmlNode xmlNode = AdmPermsXmlNodeList[cnt];
                // The element text is stored as is; IsLogedUserAllowed compares it exactly with a
                // login name or group name.
                string writerOrGroup = xmlNode.InnerText;
                AdministrationPermissions.Allow.Add(writerOrGroup);
            }
        }

        /// <summary>
        /// Save configuration do WorkBoxListConfiguration.xml in List
        /// </summary>
        public void SaveConfiguration()
        {
            int cnt = 0;
            // Builds the document by string concatenation; the URLs and Allow entries go through
            // SecurityElement.Escape so quotes, ampersands and angle brackets stay valid XML.
            // Booleans are written as "True" or "False", which LoadConfiguration parses back.
            string xmlContent = "<WorkBoxListConfiguration>\r\n" +
                                "\t<WorkBoxForms Enabled=\"" + this.WorkBoxForms.Enabled.ToString() + "\">";
            for (cnt = 0; cnt < this.WorkBoxForms.Count; cnt++)
            {
                xmlContent += "<Form ContentTypeId=\""           + this.WorkBoxForms[cnt].ContentTypeId     + 
                                            "\" DisplayFormUrl=\""           + System.Security.SecurityElement.Escape(this.WorkBoxForms[cnt].DisplayFormUrl)     +
                                            "\" EditFormUrl=\""              + System.Security.SecurityElement.Escape(this.WorkBoxForms[cnt].EditFormUrl)        +
                                            "\" DisplayEnabled=\""           + this.WorkBoxForms[cnt].DisplayEnabled.ToString() +
                                            "\" EditEnabled=\""              + this.WorkBoxForms[cnt].EditEnabled.ToString() + "\"/>\r\n";
            }
            xmlContent += "\t</WorkBoxForms>";
            xmlContent += " <AdministrationPermissions>";
            for (cnt = 0; cnt < this.AdministrationPermissions.Allow.Count; cnt++)
            {
                xmlContent += "<Allow>" + System.Security.SecurityElement.Escape(this.AdministrationPermissions.Allow[cnt]) + "</Allow>";
            }
            xmlContent += "    </AdministrationPermissions>\r\n" +
                            "</WorkBoxListConfiguration>";
            // Overwrites the file loaded earlier with the new content, and Update commits the
            // change.
            file.SaveBinary(System.Text.Encoding.UTF8.GetBytes(xmlContent));
            file.Update();
        }

        /// <summary>
        /// The starting document for a list with no file: forms disabled, no Form entries and no
        /// permissions section.
        /// </summary>
        private string GetEmptyXmlDocument()
        {
            string xmlContent = "<WorkBoxListConfiguration>\r\n" +
                                "\t<WorkBoxForms Enabled=\"False\">\r\n" +
                                "\t</WorkBoxForms>\r\n" +
                                "</WorkBoxListConfiguration>";
            return xmlContent;
        }

        /// <summary>
        /// Form settings in list order, plus the global Enabled switch and a lookup by content type
        /// ID.
        /// </summary>
        public sealed class WorkBoxFormsList : List<WorkBoxForm>
        {
            public bool Enabled;

            /// <summary>
            /// Update ContentTypeIds in configuration
            /// </summary>
            /// <param name="contentTypes">Current ContentType collection</param>
            public void UpdateContentTypesInConfiguration(SPContentTypeCollection contentTypes)
            {
                if (Enabled)
                {
                    List<WorkBoxForm> WBFormsList = new List<WorkBoxForm>();
                    WorkBoxForm wbform;
                    SPContentType ct;
                    int cnt = 0;

                    for (cnt = 0; cnt < contentTypes.Count; cnt++)
                    {
                        ct = contentTypes[cnt];
                        if (ct.Sealed == false)
                        {
                            wbform = this[ct.Id.ToString()];
                            if (wbform != null)
                            {
                                WBFormsList.Add(wbform);
                            }
                            else
                            {
                                wbform = new WorkBoxForm(ct.Id.ToString(), string.Empty, string.Empty, false, false);
                                WBFormsList.Add(wbform);
                            }
                        }
                    }

                    // Clearing happens only after the new list is built, because the lookup above
                    // reads the current entries.
                    this.Clear();
                    this.AddRange(WBFormsList);
                }
                else
                {
                    this.Clear();
                }
            }

            /// <summary>
            /// Load ContentTypes to configuration when WorkBox is disabled
            /// </summary>
            /// <param name="contentTypes">Current ContentType collection</param>
            public void LoadContentTypesToConfigurationWhenEnabledFalse(SPContentTypeCollection contentTypes)
            {
                if (this.Enabled)
                {
                    throw new Exception("Enabled must be false.");
                }
                WorkBoxForm wbform;
                SPContentType ct;
                int cnt = 0;
                
                this.Clear();

                for (cnt = 0; cnt < contentTypes.Count; cnt++)
                {
                    ct = contentTypes[cnt];
                    if (ct.Sealed == false)
                    {
                        wbform = new WorkBoxForm(ct.Id.ToString(), string.Empty, string.Empty, false, false);
                        this.Add(wbform);
                    }
                }
            }

            public void AddWorkBoxForm(string contentTypeId, string displayFormUrl, string editFormUrl, bool displayEnabled, bool editEnabled)
            {
                this.Add(new WorkBoxForm(contentTypeId, displayFormUrl, editFormUrl, displayEnabled, editEnabled));
            }

            /// <summary>
            /// Linear search that returns the first entry whose ID matches exactly
            /// (case-sensitive), or null when none matches; the integer indexer of the base list is
            /// still available.
            /// </summary>
            public WorkBoxForm this[string contentTypeId]
            {
                get
                {
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (this[i].ContentTypeId.Equals(contentTypeId))
                        {
                            return this[i];
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Settings for one content type: its display and edit form URLs, and whether each form is
        /// switched on.
        /// </summary>
        public sealed class WorkBoxForm
        {
            public string ContentTypeId = string.Empty;
            public string DisplayFormUrl = string.Empty;
            public string EditFormUrl = string.Empty;
            public bool DisplayEnabled;
            public bool EditEnabled;

            public WorkBoxForm(string contentTypeId, string displayFormUrl, string editFormUrl, bool displayEnabled, bool editEnabled)
            {
                this.ContentTypeId = contentTypeId;
                this.DisplayFormUrl = displayFormUrl;
                this.EditFormUrl = editFormUrl;
                this.DisplayEnabled = displayEnabled;
                this.EditEnabled = editEnabled;
            }
        }

        public sealed class WBAdministrationPermissions
        {
            public List<string> Allow;

            public WBAdministrationPermissions()
            {
                Allow = new List<string>();
            }

            /// <summary>
            /// Check permissions for actual user
            /// </summary>
            public bool IsLogedUserAllowed()
            {
                SPWeb web = SPContext.Current.Web;
                SPUser user = web.CurrentUser;

                List<string> userGroups = new List<string>();
                userGroups.Add(user.LoginName);
                for (int i = 0; i < user.Groups.Count; i++)
                {
                    userGroups.Add(user.Groups[i].Name);
                }

                int j = 0;
                for (int i = 0; i < userGroups.Count; i++)
                {
                    for (j = 0; j < this.Allow.Count; j++)
                    {
                        if (userGroups[i].Equals(this.Allow[j]))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
    }
}
