/*
 * Filters list alert e-mails so that the recipient does not see columns their column-permission
 * settings hide. OnNotification runs under elevated privileges and opens the alert's site and web.
 * It resolves the item's content type and builds a ContentTypeManager for the alert's user. When
 * the product is installed, the feature is active and the list is configured,
 * GetFieldsUnderSCPPermissionsToCut uses IsVisibilityChanged on each column to collect the columns
 * the user may neither edit nor display. CutFields then strips their rows from the HTML body and
 * SendAlert mails the result. No branch drops the alert; at most, rows are removed from its body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.Common;
using System.Xml;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Utilities;
using System.Web.Caching;
using System.Web;
using System.Web.Security;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.SharePointColumnProtectorPro.WebControls 
{
    /// <summary>
    /// Registered as an alert notify handler, so SharePoint hands each alert e-mail to
    /// OnNotification, and this class is responsible for actually sending it.
    /// </summary>
    public class AlertHandler : IAlertNotifyHandler
    {
        SCPLogger logger = new SCPLogger("SCP Pro - AlertHandler");
        
        /// <summary>
        /// Kind of item event behind the alert; only Changed alerts are tested for whether any
        /// edited column survived the cut.
        /// </summary>
        enum AlertType 
        { 
            Added, 
            Changed, 
            Deleted 
        }
         
        #region Funkcie pre zistenie verzie SCP vyuzivajuce caching

        private const string IsSCPInstalledCacheKey = "IsSCPInstalledCacheKey";
         
        #endregion


        /// <summary>
        /// Maps the raw event code: 1 gives Added, 2 Changed, 3 Deleted; any other code, for
        /// example 4, keeps the default Changed.
        /// </summary>
        private AlertType GetAlertType(SPAlertEventData spAlert)
        {

            AlertType result = AlertType.Changed;

            if (spAlert.eventType == 1)
            {
                // item added
                result = AlertType.Added;
            }
            else if (spAlert.eventType == 2)
            {
                // item changed
                result = AlertType.Changed;
            }
            else if (spAlert.eventType == 3)
            {
                // item deleted
                result= result = AlertType.Deleted;
            }

            return result;
 

        }
         
         
        /// <summary>
        /// whether SCP is installed
        /// </summary>
        bool IsSCPInstalled
        {
            get
            {
                // If the licensing lookup throws, the empty catch leaves this false, so the alert
                // is treated as for an uninstalled product; the value is not cached here, so every
                // read repeats the lookup.
                bool isInstalled = false;
              
                try
                {
                    isInstalled = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
                }
                catch { }
            
                return isInstalled;

            }
        }

        /// <summary>
        /// Returns true after the elevated block; exceptions inside that block are caught, logged
        /// and followed by one more send attempt instead of being passed to the caller.
        /// </summary>
        public bool OnNotification(SPAlertHandlerParams ahp)
        {
           logger.Verbose("*****************  AlertHandler OnNotification() start " + DateTime.Now.ToLongTimeString() + "********************");

           // Elevation lets the handler read list settings, items and users with the application
           // pool account, whatever the alert recipient's own rights are.
           SPSecurity.RunWithElevatedPrivileges(delegate()
           {
               SPSite site = null;
               SPWeb web = null;
               try
               {
                   logger.Verbose("Get current web context");
                   // Site and web are opened inside the elevated delegate so they carry elevated
                   // rights; the finally block disposes both, even after an early return.
                   site = new SPSite(ahp.siteId);
                   web = site.OpenWeb(ahp.webId);

                   // FeatureHelper.ScpFeatureActivated takes a context object, so one is built
                   // from the web just opened.
                   var fakeContext = ContentTypeManager.FakeSPContext(web);

                   logger.Verbose("Check if Scp Feature Activated");

                   // check if feature activated
                    if (IsSCPInstalled && FeatureHelper.ScpFeatureActivated(fakeContext))
                    {
                        logger.Verbose("Get list with Guid {0} on the web '{1}'", ahp.a.ListID, web.Title);
                        SPList list = web.Lists[ahp.a.ListID];

                        int userID = ahp.a.UserId;
                        logger.Verbose("Get alert user ID={0}", userID);
                        // Rights are evaluated below for this recipient, looked up by the alert's
                        // UserId, not for whoever changed the item.
                        SPUser user = web.AllUsers.GetByID(userID);

                        logger.Verbose("Get SPAlertEventData");
                        // Only the first event in eventData is used; its itemId and eventXml drive
                        // the rest of the method.
                        SPAlertEventData spAlert = ahp.eventData[0];
                         
                        logger.Verbose("Create instance of ContentTypeManager");
                        // Stays empty if every lookup below throws, and the manager is then built
                        // with an empty content type id.
                        string ct = string.Empty;

                        try
                        {
                            // Uses the alert's own item when present, falling back to the first
                            // list content type when that item has none. Otherwise the item is
                            // fetched by the event's itemId. If that fetch fails, for example when
                            // the item no longer exists, the list's first content type is used.
                            if (ahp.a.Item != null)
                            {
                                if (ahp.a.Item.ContentType == null)
                                {
                                    if (ahp.a.List != null)
                                        ct = ahp.a.List.ContentTypes[0].Id.ToString();
                                    else
                                        ct = list.ContentTypes[0].Id.ToString();
                                }
                                else
                                    ct = ahp.a.Item.ContentType.Id.ToString();
                            }
                            else
                            {
                                SPListItem item = null;
                                try
                                {
                                    item = list.GetItemById(spAlert.itemId);

                                        if (item.ContentType == null)
                                            ct = list.ContentTypes[0].Id.ToString();
                                        else
                                            ct = item.ContentType.Id.ToString();
                                    
                                }
                                catch (Exception)
                                {
                                        ct = list.ContentTypes[0].Id.ToString();                                        
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }
                        

                       // Every permission check that follows goes through this manager, bound to
                       // the list, the recipient and the resolved content type id.
                       ContentTypeManager ctManager = new ContentTypeManager(web, list.ID, user, ct);

                       // If the list is not Enabled, the settings do not Exist, the content type
                       // is not available or the trial has expired, the original body goes out
                       // unchanged.
                       if (!ctManager.Enabled || !ctManager.Exists || !ctManager.ContentTypeAvailable || Trial.Expired())
                        {
                            logger.Verbose("SCP is turned off on list or trial expired ");

                            SendAlert(ahp, web);

                            // This return leaves only the delegate; the finally block still
                            // disposes the web and site, and OnNotification still returns true.
                            return;
                        }


                        // Recipients for whom DoesIgnoreSCP is true receive the full, unfiltered
                        // body.
                        if (ctManager.DoesIgnoreSCP(user))
                        {
                             
                            SendAlert(ahp, web);

                            logger.Verbose("Alert '{0}' was sent unchanged to user '{1}'. SCP permissions skipped due to user sharepoint rights level.", ahp.headers["subject"],user.LoginName);

                            return;

                        }

                        // get type of alert
                        AlertType alertType = GetAlertType(spAlert);

                        logger.Verbose("Get item with ID={0} connected with alert", ahp.eventData[0].itemId);

                        XmlDocument xmlAlert = new XmlDocument();
                        // The field list is read from the Fields element of eventXml; if that
                        // element is missing, SelectSingleNode gives null, the next line throws,
                        // and the outer catch sends the still untouched body.
                        xmlAlert.LoadXml(spAlert.eventXml);

                        //Zistenie filedov v tele alertu

                        logger.Verbose("Get alert body fields");
                        XmlNode fieldsNodes = xmlAlert.SelectSingleNode("//Fields");

                        
                        // A Fields element without children leaves nothing to filter, so the else
                        // branch sends the alert as it is.
                        if(fieldsNodes.HasChildNodes)
                    {


                        //Zistnie filedov pre ktore skript nepovolil pristup

                        List<string> changedFieldDisplayNames = null;

                        // fieldsToOmmit holds column titles, which CutFields matches against the
                        // row labels in the HTML body; changedFieldDisplayNames receives internal
                        // names, which CutFields checks only for "Created".
                        List<string> fieldsToOmmit = GetFieldsUnderSCPPermissionsToCut(ctManager, list, user, fieldsNodes, out changedFieldDisplayNames);


                        //ak existuju filedy kotre netreba zobrazit, nahradit
                        if (fieldsToOmmit.Count > 0)
                        {
                            // Counts kept rows that are still marked as edited; zero on a Changed
                            // alert means every edited column was cut out.
                            int cutOutEditedFieldsCounter = 0;  // ciselny vyjadrenie 
                            List<string> cutOutChangedFieldDisplayNames = new List<string>();


                            logger.Verbose("try to cut from alert's body hidden fields");
                            //ak existuju filedy kotre netreba zobrazit, nahradit
                            ahp.body = CutFields(ahp.body, fieldsToOmmit, changedFieldDisplayNames, out cutOutEditedFieldsCounter, out cutOutChangedFieldDisplayNames);


                            // Example: a change touched Status and Cost, and both are hidden from
                            // the recipient. Both rows are cut, no edited span remains, the
                            // counter is 0 and this flag is true. If Status were visible, the
                            // counter would be 1 and the flag false.
                            bool isCutAllByUserSCP = cutOutEditedFieldsCounter == 0 &&  alertType == AlertType.Changed;

                            if(alertType == AlertType.Changed)
                            {
                                logger.Verbose("Item with ID={0} was changed", spAlert.itemId);

                                // Both branches send the trimmed body; the flag only decides which
                                // log line is written, and the second branch also records the
                                // names of the cut columns.
                                if (!isCutAllByUserSCP)
                                {
                                    SendAlert(ahp, web);

                                    logger.Verbose("----------------  Alert '{0}' was sent to user {1} -------------------------", ahp.headers["subject"], user.LoginName);
                                }
                                else
                                {

                                    // Joins the cut names as "A , B , " and drops the final
                                    // character; the text is used only in the log line.
                                    StringBuilder sbFieldNames = new StringBuilder();
                                    foreach(var f in cutOutChangedFieldDisplayNames)                                    
                                        sbFieldNames.Append(f + " , ");

                                    string fieldNames = sbFieldNames.ToString();

                                    if (fieldNames.Length > 0)
                                        fieldNames = fieldNames.Substring(0, fieldNames.Length - 1);
                                    
                                    SendAlert(ahp, web);

                                    logger.Verbose(" --------------  Empty alert '{0}' was sent to user {2}. All edited columns ( {1} ) are hidden for {2}.", ahp.headers["subject"], fieldNames, user.LoginName);

                                    
                                }

                            }
                            else if (alertType == AlertType.Added)
                                logger.Verbose("Item with ID={0} was added", spAlert.itemId);
                            else if (alertType == AlertType.Deleted)
                                logger.Verbose("Item with ID={0} was deleted", spAlert.itemId);

                            // Added and Deleted alerts are sent once here with the trimmed body,
                            // without the edited-row test.
                            if (alertType != AlertType.Changed)
                            {
                                SendAlert(ahp, web);

                                logger.Verbose("---------- Alert '{0}' was sent to user {1} ----------", ahp.headers["subject"], user.LoginName);

                            }


                        }
                        else
                        {
                            logger.Verbose("All alert fields are allowed for user that is connected with this alert");

                            SendAlert(ahp, web);

                            logger.Verbose("----------  Alert '{0}' was sent to user '{1}' -------------", ahp.headers["subject"], user.LoginName);

                        }
                    }
                    else
                    {
                        SendAlert(ahp, web);

                        logger.Verbose("-----------  Alert '{0}' was sent unchanged to user '{1}'. Alert body has no fields. ---------------", ahp.headers["subject"], user.LoginName);
                    }

                    }
                    else
                    {
                        // IsSCPInstalled is read again only to choose the log message; both
                        // branches send the unchanged body.
                        if (!IsSCPInstalled)
                        {
                            SendAlert(ahp, web);

                            logger.Verbose("SCP product not installed. Alert '{0}' was sent unchanged to user '{1}'", ahp.headers["subject"], ahp.a.User.LoginName);
                        }
                        else
                        {
                            SendAlert(ahp, web);

                            logger.Verbose("Feature not activated. Alert '{0}' was sent unchanged to user '{1}'", ahp.headers["subject"], ahp.a.User.LoginName);

                        }
                    }

                   
                }
                catch (Exception ex)
                {
                    // Filtering failed part way, so the body may or may not have been trimmed yet;
                    // whatever ahp.body holds is what gets sent.
                    logger.Unexpected("Could not change alert '{0}' before sending it .", ahp.headers["subject"]);
                    logger.Unexpected(ex.Message);
                    logger.Unexpected(ex.StackTrace);
                    
                    
                    // A failure to send here is only logged: the alert is lost, but OnNotification
                    // still returns true.
                    try
                    {
                        SendAlert(ahp,web);

                       
                    }
                    catch (Exception ex2)
                    {
                        logger.Unexpected("Could not send alert '{0}'.", ahp.headers["subject"]);
                        logger.Unexpected(ex2.Message);
                        logger.Unexpected(ex2.StackTrace);
                    }

                }

                finally
                {
                // The web is disposed before its site; the null checks cover a failure while
                // opening either one.
                if (web != null)
                    web.Dispose();
                
                if (site != null)
                    site.Dispose();
                }
                 
            });


            logger.Verbose("***************** AlertHandler OnNotification() end " + DateTime.Now.ToLongTimeString() + "*****************");

           

            return true;
        }



        

        /// <summary>
        /// kazdy odstaveni filed, ktory nesmie vidiet current user, sa odstavi aj z tela alertu. Dalej sa nastavi
        /// </summary>
        string CutFields(string fullAlertBody, List<string> cutFields, List<string> changedFieldDisplayNames, out int cutOutEditedFieldsCounter, out List<string> cutoutEditedFielDisplaytNames)
        {

             
            // The outputs are set first, so the caller gets 0 and an empty list even when the body
            // has no <body> tag or parsing throws.
            cutOutEditedFieldsCounter = 0;

            cutoutEditedFielDisplaytNames = new List<string>();
            

            string fullNewBody = fullAlertBody;


            try
            {
                string topHalfOfBody = string.Empty;
                string bottomHalfOfBody = string.Empty;

                // The text is split into what precedes "<body>", the part from "<body>" through
                // "</body>", and what follows; only the middle part is edited, and without
                // "<body>" the input comes back unchanged.
                int start = fullAlertBody.IndexOf("<body>");

                if (start >= 0)
                {
                    topHalfOfBody = fullAlertBody.Substring(0, start);

                    int end = fullAlertBody.IndexOf("</body>");

                    if (end > 0)
                    {
                        // "</body>" is 7 characters, so end + 7 is the first index after the tag;
                        // the bottom part stays empty when the tag ends the string.
                        if (end + 7 < fullAlertBody.Length)
                        {
                            bottomHalfOfBody = fullAlertBody.Substring(end + 7);
                        }

                        // Example: total length 100, top 10 and bottom 5 give Substring(10, 85),
                        // which keeps both "<body>" and "</body>" in the middle part.
                        string body = fullAlertBody.Substring(start, fullAlertBody.Length - topHalfOfBody.Length - bottomHalfOfBody.Length);

                        // Each element after the first begins right after a "<tr>", so a row is
                        // removed by replacing "<tr>" plus that element; Replace removes every
                        // identical copy of it.
                        string[] bodyRows = body.Split(new string[] { "<tr>" }, StringSplitOptions.None);

                        int bodyRowIndex = 0;

                        foreach (string bodyRow in bodyRows)
                        {
                            logger.Verbose("Alert body row: " + bodyRow);

                            bool foundToHideItem = false;

                            // The final element is never matched against cutFields. It loses its
                            // text up to the first "</tr>" only when Created was marked hidden and
                            // the element holds the descriptiontext block, and then the loop ends.
                            if (bodyRowIndex == bodyRows.Length - 1) // last
                            {
                                

                                // remove the description for removed item
                                if (changedFieldDisplayNames.Contains("Created") && bodyRow.IndexOf("descriptiontext") > -1)
                                {
                                    logger.Verbose("This row is hidden from user -> marked to remove from alert");

                                    try
                                    {
                                        string rowNode = bodyRow.Substring(0, bodyRow.IndexOf("</tr>") + 5);
                                        body = body.Replace("<tr>" + rowNode, "");
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                break;
                            }


                            foreach (string field in cutFields)
                            {
                                // A row matches when a cell holds exactly the column title
                                // followed by a colon, as in <td class="x">Status:</td> for
                                // Status; Regex.Escape makes a title such as "Cost (USD)" match
                                // literally.
                                if (Regex.Match(bodyRow, "<td.*?>" + Regex.Escape(field) + ":</td>").Success)
                                {

                                    foundToHideItem = true;

                                    logger.Verbose("This row is hidden from user -> marked to remove from alert");

                                    cutoutEditedFielDisplaytNames.Add(field);

                                    // Stops at the first matching title, so each row is added to
                                    // the cut list at most once.
                                    break;
                                }

                            }

                            if (foundToHideItem)
                            {
                                body = body.Replace("<tr>" + bodyRow, "");
                            }
                            else
                            {
                                // Only rows that are kept are counted, so the counter reflects
                                // edited columns the recipient can still see.
                                if (Regex.Match(bodyRow, "<span class=\"edited\">").Success)
                                {
                                    logger.Verbose("This row was edited");
                                    cutOutEditedFieldsCounter++;

                                }
                            }


                            bodyRowIndex++;
                        }



                        // The body is reassembled only when both tags were found; otherwise
                        // fullNewBody still holds the original.
                        fullNewBody = topHalfOfBody + body + bottomHalfOfBody;


                        logger.Verbose("Output: '{0}'", body);

                    }
                }


            }


            catch (Exception ex)
            {
                logger.Unexpected("CutFields error " + ex.Message);

                // On any error the whole original body is returned, never a partly trimmed one.
                fullNewBody = fullAlertBody;
            }


            return fullNewBody;

        }


        


        /// <summary>
        /// Vrati zoznam filedov podla toho ake prava dostal spravcom SCP aktualny pouzivatel. Tento zoznam budu maliker vlastnost DisplayName, lebo to tak koncovym userom ukazuje Alert.
        /// </summary>     
        List<string> GetFieldsUnderSCPPermissionsToCut(ContentTypeManager ctManager, SPList listForAlert, SPUser  user, XmlNode fields, out List<string> changedFieldDisplayNames)
        {

            // The early returns give an empty list, so missing settings mean nothing is cut; the
            // outer catch returns whatever was collected before the error.
            List<string> cutFields = new List<string>();           

            changedFieldDisplayNames = new List<string>();

            try
            {
                if (ctManager.ContentTypes == null)
                {                  
                    return cutFields;
                }
                if (ctManager.ContentType == null)
                {
                    logger.High("Could not find SCP settings for content type connected with alert item");                 
                    return cutFields;
                }

                logger.Verbose(" ------------- Content type: {0} -----------------", ctManager.ContentType.Name);

                if (!ctManager.ContentType.Available)
                {
                    logger.Verbose("Skipped -> not configured in SCP settings");

                    return cutFields;
                }


                // First, test all of the fields. Will check whether the field is allowed.

                for (int i = 0; i < listForAlert.Fields.Count; i++)
                {
                    try
                    {
                        // In this pass every visible list column is tested; one that fails adds
                        // its title to the cut list and its internal name to the out list, and an
                        // error on one column is logged while the loop goes on.
                        SPField field = listForAlert.Fields[i];

                        logger.Verbose("Checking field '{0}'. ", field.InternalName);

                        if (!field.Hidden)
                        {

                            if (IsVisibilityChanged(listForAlert, field, user, ctManager))
                            {
                                cutFields.Add(field.Title);
                                changedFieldDisplayNames.Add(field.InternalName);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        logger.Medium("Checking field error: ", ex);
                    }
                }



                for (int i = 0; i < fields.ChildNodes.Count; i++)
                {
                    try
                    {
                        XmlNode child = fields.ChildNodes[i];
                        XmlAttribute name = child.Attributes["Name"];
                        XmlAttribute hidden = child.Attributes["Hidden"];

                        if (listForAlert.Fields.GetFieldByInternalName(name.Value) == null)
                        {
                            logger.Verbose("Checking alert field '{0}'. ", name);

                            if (name != null && hidden == null)
                            {
                                SPField field = listForAlert.Fields.GetFieldByInternalName(name.Value);

                                if (IsVisibilityChanged(listForAlert, field, user, ctManager))
                                {
                                    cutFields.Add(field.Title);
                                    changedFieldDisplayNames.Add(field.InternalName);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Unexpected("Checking field error: ", ex);
                    }

                }

                // addittional hidden fields

                Field createdField = Field.Get(ctManager.ContentType.Fields, SPBuiltInFieldId.Created);

                // Created is checked on its own against the content type's settings; when the user
                // may neither edit nor display it, its internal name goes into both lists, which
                // lets CutFields remove the final description row.
                if (createdField != null)
                {

                    bool created = ctManager.Edit(user, createdField);
                    bool disp = ctManager.Display(user, createdField);
                    bool test = created || disp;


                    if (!test)
                    {
                        logger.Verbose("Modyfication information is hidden to user {0}. ", user.LoginName);
                   
                        cutFields.Add(createdField.InternalName);      
                           
                        changedFieldDisplayNames.Add(createdField.InternalName);
                    }
                }


            }
            catch (Exception ex)
            {
                logger.Unexpected("GetFieldsUnderSCPPermissionsToCut() error. AlertXML '{0}' .", fields.OuterXml);
                
                logger.Unexpected("Message: ", ex);
            }


            return cutFields;

        }



        /// <summary>
        /// Returns true only when the column, possibly swapped for another below, is among the
        /// content type's configured fields and the user has neither the edit nor the display
        /// right.
        /// </summary>
        private bool IsVisibilityChanged(SPList listForAlert, SPField field, SPUser user, ContentTypeManager ctManager)
        {
            bool test = false;



            // fieldName keeps the original internal name, so the later checks still test the
            // column asked about after field has been swapped.
            string fieldName = field.InternalName;

            if (ContentTypeManager.FieldDisabled(field))
            {
                return false;
            }

            // Some columns are judged through another list column fetched by id, so their
            // visibility follows that column's setting; the Created-info group is judged through
            // Created.
            if (ContentTypeManager.IsTitleField(fieldName))
            {
                field = listForAlert.Fields[new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247")];
            }

            if (ContentTypeManager.IsFileLeafRefField(fieldName))
            { 
                field = listForAlert.Fields[new Guid("8553196d-ec8d-4564-9861-3dbe931050c8")];
            }

            if (ContentTypeManager.IsCreatedInfoField(fieldName))
            {
                // SCP permissions are set to field Created only. Other hidden fields are not wrapped with SCP.
                field = listForAlert.Fields[SPBuiltInFieldId.Created];
            }

            // For content type ids starting with "0x0120" outside a document library, only the
            // title column is checked, through the same column used for the file-name case; any
            // other column returns false.
            if (ctManager.ContentType.Id.StartsWith("0x0120") && listForAlert.BaseType != SPBaseType.DocumentLibrary)
            {
                if (ContentTypeManager.IsTitleField(fieldName))
                {
                    field = listForAlert.Fields[new Guid("8553196d-ec8d-4564-9861-3dbe931050c8")];
                }
                else
                {
                    return false;
                }
            }





            // A column missing from the content type's configured fields is never reported as
            // hidden.
            if (Field.Get(ctManager.ContentType.Fields, field.Id) != null)
            {

                if (!ctManager.Edit(field, user) && !ctManager.Display(field, user))
                {
                    logger.Verbose("Field '{0}' is hidden to user {1}. ", fieldName, user.LoginName);

                    test = true;
                }

            }        
            return test;

        }

        

        /// <summary>
        /// Sends whatever ahp.body holds at call time, with the original headers, through the web
        /// opened in OnNotification.
        /// </summary>
        void SendAlert(SPAlertHandlerParams ahp, SPWeb web)
        {

            SPUtility.SendEmail(web, ahp.headers, ahp.body);

        }

        
    }
}
