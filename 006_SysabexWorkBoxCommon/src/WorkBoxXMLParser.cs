/*
 * Builds a per-item menu of workflow actions from state XML that is stored as one file per running
 * workflow instance, and reads or rewrites parts of that state XML. GetItemActionMenuDocument
 * loads each state file under elevated privileges, strips and decodes its text, then hands it to
 * GetActions and IsAllowed to keep only the actions the current user may run. The permission
 * checks all build one list of names from the current user's login name plus every group name, and
 * test it against ';', ',' or line-break separated Allow and Disallow lists, with Disallow taking
 * precedence. Every other method parses its string argument into a fresh XmlDocument, so no state
 * is shared between calls, and the setters return the rewritten XML as a new string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using System.Xml;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Instance methods keep no fields, so one instance can be reused for any number of documents,
    /// and creating a new one per call is equally valid.
    /// </summary>
    public sealed class WorkBoxXMLParser
    {
        /// <summary>
        /// Vrati obsah suboru ako retazec (UTF-8).
        /// </summary>
        private static string GetWorkflowStateXml(SPFile wf)
        {
            byte[] content = wf.OpenBinary();
            // Encoding.UTF8.GetString keeps a leading byte-order mark as the character U+FEFF, so
            // it is trimmed here; otherwise the later Substring would cut at the wrong position.
            return System.Text.Encoding.UTF8.GetString(content).TrimStart('\uFEFF');
        }
        /// <summary>
        /// Vrati XML dokument kde koren je elemnt State, obsahuje elementy Action pre povolene akcie a ich uri.
        /// </summary>
        public static XmlDocument GetItemActionMenuDocument(SPListItem item)
        {
            string itemID = item.ID.ToString();
            // The list ID is wrapped in braces, giving the "{guid}" form that is placed into the
            // listID query parameter below.
            string listID = "{" + item.ParentList.ID.ToString() + "}";
            
            SPWorkflowCollection workflows = item.Workflows;
            XmlDocument xmlD = new XmlDocument();
	        XmlDeclaration dec;
            XmlElement root;
            // The document is empty here, so DocumentElement is null and InsertBefore with a null
            // reference node simply appends; the declaration therefore ends up ahead of the State
            // root added next.
            dec = xmlD.CreateXmlDeclaration("1.0", "utf-8", null);
            root = xmlD.CreateElement("State");
            xmlD.InsertBefore(dec, xmlD.DocumentElement);
            xmlD.AppendChild(root);
            // Each workflow is handled inside its own try block, so an exception on one workflow
            // (missing attributes, bad encoding, malformed XML) drops only that workflow's
            // remaining actions and the loop continues with the next one.
            for (int i = 0; i < workflows.Count; i++)
            {
                try
                {
                    SPWorkflow wf = workflows[i];
                    #region WorkflowHandle
                    // Only workflows that are still running and expose at least one modification
                    // are considered; completed ones contribute no actions.
                    if (wf.IsCompleted == false)
                        if (wf.Modifications.Count > 0)
                        {
                            bool isWorkbox = false;
                            string xmlToParse = string.Empty;
                            // The site and web are reopened by ID inside the elevated delegate,
                            // because objects taken from SPContext keep the current user's
                            // identity; only the new SPSite carries the elevated account.
                            SPSecurity.RunWithElevatedPrivileges(delegate()
                                {
                                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                                {
                                    site.AllowUnsafeUpdates = true;
                                    using (SPWeb weboverenia = site.AllWebs[SPContext.Current.Web.ID])
                                    {
                                        weboverenia.AllowUnsafeUpdates = true;
                                        try
                                        {
                                            // The state file is looked up by the workflow instance
                                            // ID inside the WorkBoxWorkflows folder; if the lookup
                                            // or read throws, isWorkbox stays false and the
                                            // workflow adds nothing to the menu.
                                            xmlToParse = GetWorkflowStateXml(weboverenia.Folders["WorkBoxWorkflows"].Files[wf.InstanceId.ToString()]);
                                            isWorkbox = true;
                                        }
                                        catch
                                        {
                                            isWorkbox = false;
                                        }
                                        // The flags are reset before each using block disposes its
                                        // object, so they are restored even though the values set
                                        // above are not needed after the read.
                                        weboverenia.AllowUnsafeUpdates = false;
                                    }
                                    site.AllowUnsafeUpdates = false;
                                }
                            });                        
                            #region ParseActions
                            if (isWorkbox)
                            {
                                // The first eight characters are dropped and the rest goes through
                                // WBHtmlDecode, so the stored file must hold that fixed prefix
                                // followed by URL-token text produced by WBHtmlEncode.
                                xmlToParse = xmlToParse.Substring(8);
                                xmlToParse = WBHtmlDecode(xmlToParse);

                                // GetActions and IsAllowed are instance methods, so an instance is
                                // needed here even though it holds no data.
                                WorkBoxXMLParser state = new WorkBoxXMLParser();
                                List<Action> actions = state.GetActions(xmlToParse);
                                for (int j = 0; j < actions.Count; j++)
                                {
                                    // IsAllowed parses the whole XML again for each action; if an
                                    // action lacks an Allow or Disallow element the exception ends
                                    // this workflow's loop, and the outer catch keeps the actions
                                    // already appended.
                                    if (state.IsAllowed(xmlToParse, actions[j].Name) == true)
                                    {
                                        XmlElement action = xmlD.CreateElement("Action");
                                        root.AppendChild(action);

                                        XmlElement actionLink = xmlD.CreateElement("Link");
                                        action.AppendChild(actionLink);
                                        // For item 5 and action "Approve" the text becomes the web
                                        // URL followed by
                                        // /_layouts/WorkBoxChangeState.aspx?itemID=5&listID={list
                                        // guid}&activity=Approve&workflowID=instance guid; the
                                        // values are concatenated as they stand.
                                        XmlText linkUrl = xmlD.CreateTextNode(item.Web.Url + "/_layouts/WorkBoxChangeState.aspx?itemID=" + itemID + "&listID=" + listID + "&activity=" + actions[j].Name + "&workflowID=" + wf.InstanceId.ToString());
                                        actionLink.AppendChild(linkUrl);

                                        XmlElement actionName = xmlD.CreateElement("Name");
                                        action.AppendChild(actionName);
                                        XmlText wrkflName = xmlD.CreateTextNode(actions[j].Name);
                                        actionName.AppendChild(wrkflName);

                                        XmlElement actionTitle = xmlD.CreateElement("Title");
                                        action.AppendChild(actionTitle);
                                        XmlText wrkflTitle = xmlD.CreateTextNode(actions[j].Title);
                                        actionTitle.AppendChild(wrkflTitle);
                                    }
                                }                            
                            }
                            #endregion
                        }
                    #endregion
                }
                catch (Exception) { }
            }
            // Normalize merges any adjacent text nodes, so each Link, Name and Title element ends
            // up with a single text child.
            xmlD.Normalize();
            return xmlD;            
        }

        public WorkBoxXMLParser()
        {
        }

        /// <summary>
        /// UrlTokenEncode is Base64 with '+' and '/' replaced by '-' and '_', and the '=' padding
        /// replaced by a trailing digit giving its count; for example, "a" becomes bytes 0x61, then
        /// "YQ==", then "YQ2".
        /// </summary>
        public static string WBHtmlEncode(string stringToEncode)
        {
            return System.Web.HttpServerUtility.UrlTokenEncode(System.Text.Encoding.UTF8.GetBytes(stringToEncode));
        }
        /// <summary>
        /// This is the exact inverse of WBHtmlEncode: the token is turned back into bytes, and
        /// those bytes are read as UTF-8, so "YQ2" yields "a" again.
        /// </summary>
        public static string WBHtmlDecode(string stringToDecode)
        {
            return System.Text.Encoding.UTF8.GetString(System.Web.HttpServerUtility.UrlTokenDecode(stringToDecode));
        }

        /// <summary>
        /// Returns the text of the first StateName element under State.
        /// </summary>
        public string GetState(string xmlToParse)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);
            // XmlNodeList's indexer returns null when nothing matches, so a missing StateName, or
            // an empty one without a child, throws a NullReferenceException here.
            return xml.SelectNodes("/State/StateName")[0].FirstChild.Value;
        }  

        /// <summary>
        /// Turns every /State/Actions/Action element, in document order, into an Action carrying
        /// its Fields.
        /// </summary>
        public List<Action> GetActions(string xmlToParse)
        {
            List<Action> listActions = new List<Action>();
            
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

	        listActions.Clear();

	        // The absolute path only matches Action elements that sit directly under
	        // State/Actions; actions placed elsewhere are ignored.
	        XmlNodeList xmlNodeListActions = xml.SelectNodes("/State/Actions/Action");
	        for (int cnt = 0; cnt < xmlNodeListActions.Count; cnt++)
	        {
		        Action wbAc = new Action();
		        // The Name, Title and Description attributes are all required; if one is absent,
		        // Attributes[...] returns null and reading .Value throws, which aborts the whole
		        // call.
		        wbAc.Name			= xmlNodeListActions[cnt].Attributes["Name"].Value;
		        wbAc.Title			= xmlNodeListActions[cnt].Attributes["Title"].Value;
		        wbAc.Description	= xmlNodeListActions[cnt].Attributes["Description"].Value;

		        // Each Field needs Name and Title attributes plus FieldValue and FieldType child
		        // elements; those children are read with InnerText, so any markup inside them is
		        // flattened to text.
		        XmlNodeList xmlFields = xmlNodeListActions[cnt].SelectNodes("./Fields/Field");
		        for (int i = 0; i < xmlFields.Count; i++)
		        {
			        Action.Field wbAcFi     = new Action.Field();
                    wbAcFi.FieldName        = xmlFields[i].Attributes["Name"].Value;
                    wbAcFi.FieldTitle       = xmlFields[i].Attributes["Title"].Value;
                    wbAcFi.FieldValue       = xmlFields[i].SelectSingleNode("./FieldValue").InnerText;
                    wbAcFi.FieldType        = xmlFields[i].SelectSingleNode("./FieldType").InnerText;
			        wbAc.Fields.Add(wbAcFi);
		        }
		        listActions.Add(wbAc);
	        }
            return listActions;
        }      
        
        public string GetChoosenActionParamValue(string xmlToParse, string paramName) 
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

            string actionRealName = xml.SelectNodes("/State/ChoosenAction")[0].InnerText;
            // Names are inserted into the XPath literal as they stand; when no action or field
            // matches, the [0] indexer yields null and the next member access throws.
            XmlNode action = xml.SelectNodes("/State/Actions/Action[@Name='" + actionRealName + "']")[0];

            string fValue = action.SelectNodes("./Fields/Field[@Name='" + paramName + "']")[0].SelectNodes("./FieldValue")[0].InnerText;
            return fValue;
        }
        
        public string GetChoosenActionName(string xmlToParse)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

            string actionRealName = xml.SelectNodes("/State/ChoosenAction")[0].InnerText;
            return actionRealName;
        } 
        
        /// <summary>
        /// The input string is not changed; callers must keep the returned OuterXml, which also
        /// carries any XML declaration that was in the input.
        /// </summary>
        public string SetChoosenActionName(string xmlToParse, string actionName)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

            xml.SelectNodes("/State/ChoosenAction")[0].InnerText = actionName;

            return xml.OuterXml;
        }

        /// <summary>
        /// Rewrites only the FieldValue text of one field in one named action and returns the whole
        /// document as a new string; if the action, field or FieldValue is missing, a
        /// NullReferenceException is thrown.
        /// </summary>
        public string ChangeFieldInAction(string xmlToParse, string actionName, string fieldName, string fieldValue)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

            XmlNode action      = xml.SelectNodes("/State/Actions/Action[@Name='" + actionName + "']")[0];
            XmlNode field       = action.SelectNodes("./Fields/Field[@Name='" + fieldName + "']")[0];
            XmlNode fieldVal    = field.SelectNodes("./FieldValue")[0];
            fieldVal.InnerText  = fieldValue;

            return xml.OuterXml;
        }

        /// <summary>
        /// Both User/UserName and User/UserId must already exist, because this method only replaces
        /// their text and never creates elements.
        /// </summary>
        public string SetUser(string xmlToParse, string userName, int userId)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
		    xml.LoadXml(xmlToParse);

		    xml.SelectNodes("/State/User/UserName")[0].InnerText = userName;
		    xml.SelectNodes("/State/User/UserId")[0].InnerText = userId.ToString();

            return xml.OuterXml;            
        }

        public int getUserId(string xmlToParse)
        {            	
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
		    xml.LoadXml(xmlToParse);
            
            int userId = 1;
            // TryParse assigns its out value in every case, so non-numeric or empty UserId text
            // makes this method return 0.
            int.TryParse(xml.SelectNodes("/State/User/UserId")[0].InnerText, out userId);
            return userId;
        }

        /// <summary>
        /// Whether the login or group name stands whole in an Allow or Disallow list, whose names
        /// are split by ';', ',' or a line break.
        /// </summary>
        private static bool ListsName(string names, string name)
        {
            // The comparison is ordinal and case-sensitive after trimming, so for "Editors;
            // Approvers,\r\nOwners" the name "Approvers" matches, while "approvers" and "Approver"
            // do not.
            return Array.Exists(names.Split(';', ',', '\r', '\n'), n => n.Trim() == name);
        }

        /// <summary>
        /// An empty Allow list admits everyone; otherwise the user's login or one of their groups
        /// must appear in it. Disallow is then checked and overrides Allow, so a user in both Allow
        /// "Editors" and Disallow "Interns" is refused.
        /// </summary>
        public bool IsAllowed(string xmlToParse, string actionName)
        {
            List<string> userGroups = new List<string>();
            int cnt = 0;

            // The candidate names are the login name followed by each group name of the current
            // web's user, so one list entry can match either a single account or a whole group.
            userGroups.Add(SPContext.Current.Web.CurrentUser.LoginName);
            for (cnt = 0; cnt < SPContext.Current.Web.CurrentUser.Groups.Count; cnt++)
            {
                userGroups.Add(SPContext.Current.Web.CurrentUser.Groups[cnt].Name);
            }

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
		    xml.LoadXml(xmlToParse);

		    string allowedGroup		= xml.SelectNodes("/State/Actions/Action[@Name='" + actionName + "']/Allow")[0].InnerText;
		    string disallowedGroup	= xml.SelectNodes("/State/Actions/Action[@Name='" + actionName + "']/Disallow")[0].InnerText;		

            // Overenie Allow a Disallow
            bool isAllowed = false;
		    // InnerText is empty, not null, when the Allow element has no text, so the
		    // empty-string tests are what select the unrestricted case.
		    if ((allowedGroup == null) || (allowedGroup.Equals(string.Empty)) || (allowedGroup.Equals("")))
		    {
			    isAllowed = true;
		    }
		    else
		    {
			    for (cnt = 0; cnt < userGroups.Count; cnt++)
			    {
				    if (ListsName(allowedGroup, userGroups[cnt]))
				    {
					    isAllowed = true;
					    break;
				    }
			    }
		    }
		
		    if (isAllowed == false)
		    {
			    return false;
		    }
		
		    // The Disallow pass only clears the flag, so it runs after Allow and takes precedence
		    // over it.
		    if ((disallowedGroup != null) && (!disallowedGroup.Equals(string.Empty)) && (!disallowedGroup.Equals("")))
		    {
			    for (cnt = 0; cnt < userGroups.Count; cnt++)
			    {
				    if (ListsName(disallowedGroup, userGroups[cnt]))
				    {
					    isAllowed = false;
					    break;
				    }
			    }
		    }
		    return isAllowed;
        }

        /// <summary>
        /// Returns entries only for fields that are visible, writable and not attachments, and that
        /// have a matching ListFields/ListField element; every other field is left out of the
        /// result.
        /// </summary>
        public List<WBListFieldPermission> GetListFieldPermissions(string xmlToParse, SPList list)
        {
            List<WBListFieldPermission> listFieldPermissions = new List<WBListFieldPermission>();

            List<string> userGroups = new List<string>();
            int cnt1 = 0;
            int cnt2 = 0;

            userGroups.Add(SPContext.Current.Web.CurrentUser.LoginName);
            for (cnt1 = 0; cnt1 < SPContext.Current.Web.CurrentUser.Groups.Count; cnt1++)
            {
                userGroups.Add(SPContext.Current.Web.CurrentUser.Groups[cnt1].Name);
            }

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

            for (cnt1 = 0; cnt1 < list.Fields.Count; cnt1++)
            {
                SPField field = list.Fields[cnt1];
                if ((true != field.Hidden) && (true != field.ReadOnlyField) && (SPFieldType.Attachments != field.Type))
                {
                    WBListFieldPermission lfp = new WBListFieldPermission();
                    lfp.FieldInternalName = field.InternalName;
                    // The match is on the field's internal name, so a ListField entry written with
                    // a display name never applies.
                    XmlNode xmlListField = xml.SelectSingleNode("/State/ListFields/ListField[@Name='" + field.InternalName + "']");
                    if(xmlListField != null)
                    {
                        listFieldPermissions.Add(lfp);
                        // EditForm
                        string allow =      xmlListField.SelectSingleNode("./EditForm/Allow").InnerText;
                        string disallow =   xmlListField.SelectSingleNode("./EditForm/Disallow").InnerText;

                        if ((allow == null) || (allow.Equals(string.Empty)) || (allow.Equals("")))
                        {
                            lfp.AllowEdit = true;
                        }
                        else
                        {
                            for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                            {
                                if (ListsName(allow, userGroups[cnt2]))
                                {
                                    lfp.AllowEdit = true;
                                    break;
                                }
                            }
                        }
                        // Edit and display rights are worked out independently from the EditForm
                        // and DispForm lists. Each flag is only written in these branches, so when
                        // no Allow entry matches, it keeps the value the new object starts with.
                        if ((disallow != null) && (!disallow.Equals(string.Empty)) && (!disallow.Equals("")))
                        {
                            for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                            {
                                if (ListsName(disallow, userGroups[cnt2]))
                                {
                                    lfp.AllowEdit = false;
                                    break;
                                }
                            }
                        }
                        // DispForm 
                        string allowd =     xmlListField.SelectSingleNode("./DispForm/Allow").InnerText;
                        string disallowd =  xmlListField.SelectSingleNode("./DispForm/Disallow").InnerText;
                        // The same Allow-then-Disallow rule as for EditForm, applied to the
                        // DispForm lists and the AllowDisplay flag.
                        if ((allowd == null) || (allowd.Equals(string.Empty)) || (allowd.Equals("")))
                        {
                            lfp.AllowDisplay = true;
                        }
                        else
                        {
                            for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                            {
                                if (ListsName(allowd, userGroups[cnt2]))
                                {
                                    lfp.AllowDisplay = true;
                                    break;
                                }
                            }
                        }
                        if ((disallowd != null) && (!disallowd.Equals(string.Empty)) && (!disallowd.Equals("")))
                        {
                            for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                            {
                                if (ListsName(disallowd, userGroups[cnt2]))
                                {
                                    lfp.AllowDisplay = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return listFieldPermissions;
        }
        /// <summary>
        /// Returns whether the current user may see the field. It uses the same Allow/Disallow rule
        /// as IsAllowed on the DispForm lists, and skips the Disallow pass once Allow has already
        /// failed.
        /// </summary>
        public bool isListFieldDisplayAllowed(string xmlToParse, string fieldInternalName)
        {
            bool result = false;

            List<string> userGroups = new List<string>();
            int cnt1 = 0;
            int cnt2 = 0;
            userGroups.Add(SPContext.Current.Web.CurrentUser.LoginName);
            for (cnt1 = 0; cnt1 < SPContext.Current.Web.CurrentUser.Groups.Count; cnt1++)
            {
                userGroups.Add(SPContext.Current.Web.CurrentUser.Groups[cnt1].Name);
            }

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);
            
            // The ListField is found by exact internal name; both DispForm/Allow and
            // DispForm/Disallow must exist under it, or the InnerText reads throw.
            XmlNode xmlListField = xml.SelectSingleNode("/State/ListFields/ListField[@Name='" + fieldInternalName + "']");
            
            if(xmlListField != null)
            {              
                // DispForm 
                string allowd =     xmlListField.SelectSingleNode("./DispForm/Allow").InnerText;
                string disallowd =  xmlListField.SelectSingleNode("./DispForm/Disallow").InnerText;

                if ((allowd == null) || (allowd.Equals(string.Empty)) || (allowd.Equals("")))
                {
                    result = true;
                }
                else
                {
                    for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                    {
                        if (ListsName(allowd, userGroups[cnt2]))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                // The result is only reset to false from true, so Disallow can narrow an Allow
                // match but cannot turn a refusal into a grant.
                if ((result) && (disallowd != null) && (!disallowd.Equals(string.Empty)) && (!disallowd.Equals("")))
                {
                    for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                    {
                        if (ListsName(disallowd, userGroups[cnt2]))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                // A field with no ListField entry carries no restriction and is shown.
                result = true;
            }                       
            return result;
        }
        /// <summary>
        /// The edit counterpart of isListFieldDisplayAllowed: it reads EditForm/Allow and
        /// EditForm/Disallow, and likewise treats an empty Allow list as everyone.
        /// </summary>
        public bool isListFieldEditAllowed(string xmlToParse, string fieldInternalName)
        {
            bool result = false;

            List<string> userGroups = new List<string>();
            int cnt1 = 0;
            int cnt2 = 0;
            userGroups.Add(SPContext.Current.Web.CurrentUser.LoginName);
            for (cnt1 = 0; cnt1 < SPContext.Current.Web.CurrentUser.Groups.Count; cnt1++)
            {
                userGroups.Add(SPContext.Current.Web.CurrentUser.Groups[cnt1].Name);
            }

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(xmlToParse);

            XmlNode xmlListField = xml.SelectSingleNode("/State/ListFields/ListField[@Name='" + fieldInternalName + "']");

            if(xmlListField != null)
            {              
                // EditForm
                string allow =      xmlListField.SelectSingleNode("./EditForm/Allow").InnerText;
                string disallow =   xmlListField.SelectSingleNode("./EditForm/Disallow").InnerText;

                if ((allow == null) || (allow.Equals(string.Empty)) || (allow.Equals("")))
                {
                    result =  true;
                }
                else
                {
                    for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                    {
                        if (ListsName(allow, userGroups[cnt2]))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if((result)&& (disallow != null) && (!disallow.Equals(string.Empty)) && (!disallow.Equals("")))
                {
                    for (cnt2 = 0; cnt2 < userGroups.Count; cnt2++)
                    {
                        if (ListsName(disallow, userGroups[cnt2]))
                        {
                            result = false;
                            break;
                        }
                    }
                }
                
            }                       
            else
            {
                // As with display, a field that has no ListField entry in the state XML may be
                // edited by anyone.
                result = true;
            }                        
            return result;
        }
    }
}
