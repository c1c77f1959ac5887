namespace Sysabex.SharePointColumnProtectorPro.Business
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Services;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.SoapServer;
    using Microsoft.SharePoint.SoapServer.SoapXml;
    using Sysabex.SharePointColumnProtectorPro;
    using Sysabex.Utilities.Licensing.ClientLicensing;


    /// <summary>
    /// The service namespace is the one the built-in SharePoint Lists service uses, so requests
    /// carrying that namespace are matched by the web methods declared here.
    /// </summary>
    [System.Web.Services.WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1), System.Web.Services.WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Lists : Microsoft.SharePoint.SoapServer.Lists // must inherit from MS Lists class
    {
        /// <summary>
        /// One static logger is shared by all instances and requests. It is written to only from
        /// the catch blocks that swallow or rethrow unexpected errors.
        /// </summary>
        private static Common.SCPLogger logger = new Common.SCPLogger("SCP 2007 - Lists Web Services");
        const string cacheKey = "IsSCPInstalledCacheKey";

        /// <summary>
        /// Licensing is queried on every read of this property. Every web method reads it first, so
        /// its result decides whether any filtering code runs at all.
        /// </summary>
        private bool IsSCPInstalled
        {
            get
            {
                bool installed = false;
                // Any exception from the licensing lookup leaves installed at false. That makes
                // the calling method fall back to the unfiltered base behaviour instead of failing
                // the request.
                try
                {
                    installed = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
                }
                catch { }
                return installed;
            }
        }

        /// <summary>
        /// Returns list and view information for the specified SharePoint list.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <param name="viewName">The internal name of the view.</param>
        /// <returns>If successful, the method returns the Xml element with the information about the list and field definitions. The method does not return permissions information if the current user does not have permission to browse the list.</returns>
        /// <remarks>
        /// Soap methods:
        /// http://msdn.microsoft.com/en-us/library/websvclists.lists.getlistandview.aspx
        /// http://msdn.microsoft.com/en-us/library/websvclists.lists.getlist.aspx
        /// </remarks>
        [WebMethod]
        public SoapXmlElement GetListAndView
            (
                string listName, 
                string viewName
            )
        {
            // The base result is fetched before any check. That way every early return, and the
            // catch path, can hand back the same unmodified element.
            SoapXmlElement listInfo = base.GetListAndView(listName, viewName); 
            if (!IsSCPInstalled)
            {
                return listInfo;
            }
            // A missing feature activation means the column rules do not apply to this site, so
            // the schema goes back exactly as SharePoint produced it.
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return listInfo;
            }
            try
            {
                // The SoapXmlElement is reparsed into an XmlDocument so that attributes can be
                // added and nodes removed. The edited text is copied back at the end.
                string listInfoXml = listInfo.OuterXml;
                SPWeb currentWeb;
                bool isOpenWeb = false;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(listInfoXml);
                // The List element of the response carries the WebId of the site that holds the
                // list. That id decides which SPWeb the permissions are evaluated against.
                XmlNode listNode = xmlDoc.SelectSingleNode("//List");
                XmlAttribute webIdAttribute = null;
                if (listNode != null)
                {
                    webIdAttribute = listNode.Attributes["WebId"];
                }
                // If WebId is absent or empty, the context web is used and isOpenWeb stays false.
                // This web is not opened here, so this method never disposes it.
                if (webIdAttribute == null)
                {
                    currentWeb = SPContext.Current.Web;
                }
                else if (webIdAttribute.Value == string.Empty)
                {
                    currentWeb = SPContext.Current.Web;
                }
                else
                {
                    // A web opened through OpenWeb is owned by this method. isOpenWeb records
                    // that, so the web is disposed once the XML has been rewritten.
                    SPSite currentSite = SPContext.Current.Site;
                    currentWeb = currentSite.OpenWeb(new Guid(webIdAttribute.Value));
                    isOpenWeb = true;
                }

                ContentTypeManager ctManager;
                Guid listId;
                // listName may be either a GUID or a list name. The matching ContentTypeManager
                // constructor is chosen so that both forms of the SOAP argument resolve to the
                // same list.
                if (ParameterValidator.IsGuid(listName, out listId))
                {
                    ctManager = new ContentTypeManager(currentWeb, listId);
                }
                else
                {
                    ctManager = new ContentTypeManager(currentWeb, listName);
                }
                // Protection is switched off for this list, so the base schema is returned
                // untouched.
                if (!ctManager.Enabled)
                {
                    return listInfo;
                }
                else if (Trial.Expired())
                {
                    return listInfo;
                }
                // LoadConfiguration runs before both GetDeniedFields calls, because the denied
                // sets are computed from the configuration it loads.
                ctManager.LoadConfiguration();
                // Display mode yields the fields the current user must not see. Below, these
                // become Hidden in Fields and are removed from every ViewFields element.
                List<string> deniedFields = 
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Display, 
                        "", 
                        false
                    );

                // Edit mode yields the fields the user may see but not change. Below, these are
                // marked ReadOnly and Sealed, unless they are already denied for display.
                List<string> disabledFields = 
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Edit, 
                        "", 
                        false
                    );
                // The rewrite is skipped only when both sets are null or empty. If one set has
                // entries, processing continues even when the other is empty.
                if (deniedFields == null || deniedFields.Count==0)
                {
                    if (disabledFields == null || disabledFields.Count == 0)
                    {
                        return listInfo;
                    }
                }
                // Only the first Fields element is used as the context for the field lookups that
                // follow.
                XmlNode fieldsNode = xmlDoc.SelectSingleNode("//Fields");
                XmlNode fieldNode;
                XmlAttribute hiddenAttribute;
                XmlNode disabledFieldNode;
                XmlAttribute readOnlyAttribute;
                XmlAttribute sealedAttribute;
                if (fieldsNode != null)
                {
                    if (deniedFields != null)
                    {
                        //hide the denied columns
                        foreach (string fieldInternalName in deniedFields)
                        {
                            // Because the path begins with //, the search runs from the document
                            // root and returns the first Field with that Name anywhere in the
                            // response. It is not limited to the children of fieldsNode.
                            fieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                            if (fieldNode != null)
                            {
                                // The Hidden attribute is forced to TRUE whether it was missing or
                                // held another value. For example, Hidden="FALSE" becomes
                                // Hidden="TRUE", and an attribute that is already TRUE is left as
                                // it is.
                                hiddenAttribute = fieldNode.Attributes["Hidden"];
                                if (hiddenAttribute == null)
                                {
                                    hiddenAttribute = xmlDoc.CreateAttribute("Hidden");
                                    hiddenAttribute.Value = "TRUE";
                                    fieldNode.Attributes.Append(hiddenAttribute);
                                }
                                else if (hiddenAttribute.Value != "TRUE")
                                {
                                    hiddenAttribute.Value = "TRUE";
                                }
                            }
                        }
                    }
                    if (disabledFields != null)
                    {
                        //disable the columns
                        foreach (string fieldInternalName in disabledFields)
                        {
                            // A field present in both sets is only hidden, not also made
                            // read-only. For example, if Salary is denied and disabled, it gets
                            // Hidden="TRUE" and no ReadOnly or Sealed attribute.
                            if (deniedFields == null || (deniedFields != null && !deniedFields.Contains(fieldInternalName)))
                            {
                                disabledFieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                                if (disabledFieldNode != null)
                                {
                                    // ReadOnly is forced to TRUE the same way Hidden is. The
                                    // attribute is appended when missing and overwritten when it
                                    // holds any other value.
                                    readOnlyAttribute = disabledFieldNode.Attributes["ReadOnly"];
                                    if (readOnlyAttribute == null)
                                    {
                                        readOnlyAttribute = xmlDoc.CreateAttribute("ReadOnly");
                                        readOnlyAttribute.Value = "TRUE";
                                        disabledFieldNode.Attributes.Append(readOnlyAttribute);
                                    }
                                    else if (readOnlyAttribute.Value != "TRUE")
                                    {
                                        readOnlyAttribute.Value = "TRUE";
                                    }
                                    
                                    // Sealed is forced to TRUE in addition to ReadOnly. Each
                                    // disabled field therefore carries both attributes when it
                                    // appears in the Fields element.
                                    sealedAttribute = disabledFieldNode.Attributes["Sealed"];
                                    if (sealedAttribute == null)
                                    {
                                        sealedAttribute = xmlDoc.CreateAttribute("Sealed");
                                        sealedAttribute.Value = "TRUE";
                                        disabledFieldNode.Attributes.Append(sealedAttribute);
                                    }
                                    else if (sealedAttribute.Value != "TRUE")
                                    {
                                        sealedAttribute.Value = "TRUE";
                                    }
                                }
                            }
                        }
                    }
                }
                // Denied fields are also removed from every ViewFields element in the response, so
                // the returned view does not reference columns the user cannot see.
                if (deniedFields != null)
                {
                    XmlNodeList viewFieldsNodeList = xmlDoc.SelectNodes("//ViewFields");
                    if (viewFieldsNodeList != null)
                    {
                        // The node list comes from SelectNodes before any removal. Walking it from
                        // the last index down visits each ViewFields element once.
                        for (int j = viewFieldsNodeList.Count - 1; j > -1; j--)
                        {
                            XmlNode viewFieldsNode = viewFieldsNodeList[j];
                            foreach (string fieldInternalName in deniedFields)
                            {
                                // A failure on one field is caught here, so the remaining denied
                                // names are still processed for this ViewFields element.
                                try
                                {
                                    // The relative path FieldRef[...] matches only direct children
                                    // of this ViewFields node. It removes the first matching
                                    // reference per denied name.
                                    XmlNode viewFieldNode = viewFieldsNode.SelectSingleNode(string.Format("FieldRef[@Name='{0}']", fieldInternalName));
                                    if (viewFieldNode != null)
                                    {
                                        viewFieldsNode.RemoveChild(viewFieldNode);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string msg = ex.Message;
                                }
                            }
                        }
                    }
                }

                // The rewritten document replaces the content of the element obtained from the
                // base call. That same object is what the method returns.
                listInfo.OuterXml = xmlDoc.OuterXml;

                // Only a web opened above is disposed. The context web is left alone, because
                // isOpenWeb is false for it.
                if (isOpenWeb && currentWeb != null)
                {
                    currentWeb.Dispose();
                }
                return listInfo;
            }
            catch (Exception ex)
            {
                // On any error the exception is logged and listInfo is returned as it stands.
                // Because OuterXml is assigned only at the end of the try block, that is the
                // unfiltered base result.
                logger.Unexpected("GetListAndView() - Unexpected error occurred. ", ex);
            }
            return listInfo;
        }

        /// <summary>
        /// Returns the list item collection of the specified list.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <param name="viewName">The internal name of the view.</param>
        /// <param name="query">A CAML query to relay in the method.</param>
        /// <param name="viewFields">An XML element that contains a CAML ViewFields element that indicates the document properties to relay in the method.</param>
        /// <param name="rowLimit">The maximum number of rows returned by the method.</param>
        /// <param name="queryOptions">A CAML QueryOptions element to pass to the method.</param>
        /// <param name="webID">The identifier of the Web site, of the current Web site, to query in the method.</param>
        /// <returns>An XML element that contains a ListItems element. The element contains a Data element, which is an internal representation of metadata for all the data items of the list that meet the specified query parameters. StartPageInfo contains information regarding pagination and encapsulates information regarding the next Web page.</returns>
        /// <remarks>
        /// Soap method:
        /// http://msdn.microsoft.com/en-us/library/websvclists.lists.getlistitems.aspx
        /// </remarks>
        [WebMethod]
        public SoapXmlElement GetListItems
            (
                string listName, 
                string viewName, 
                SoapXmlElement query, 
                SoapXmlElement viewFields, 
                string rowLimit,
                SoapXmlElement queryOptions,
                string webID
            )
        {
            // Unlike the schema methods, this one decides everything before calling the base
            // service. The base call happens exactly once on every path.
            if (!IsSCPInstalled)
            {
                return base.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return base.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
            }
            SPWeb currentWeb;
            bool isOpenWeb = false;
            // The webID argument, not the response, selects the web here. A null or empty value
            // means the context web.
            if (webID == null || webID == string.Empty)
            {
                currentWeb = SPContext.Current.Web;
            }
            else
            {
                SPSite currentSite = SPContext.Current.Site;
                // There is no try block in this method. A webID that is not a GUID makes the Guid
                // constructor throw, and that exception leaves the method.
                currentWeb = currentSite.OpenWeb(new Guid(webID));
                isOpenWeb = true;
            }

            ContentTypeManager ctManager;
            Guid listId;
            if (ParameterValidator.IsGuid(listName, out listId))
            {
                ctManager = new ContentTypeManager(currentWeb, listId);
            }
            else
            {
                ctManager = new ContentTypeManager(currentWeb, listName);
            }
            // The opened web is released before each early delegation, because the base call
            // receives webID and does not use currentWeb.
            if (!ctManager.Enabled)
            {
                if (isOpenWeb && currentWeb != null)
                {
                    currentWeb.Dispose();
                }
                return base.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
            }
            else if (Trial.Expired())
            {
                if (isOpenWeb && currentWeb != null)
                {
                    currentWeb.Dispose();
                }
                return base.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
            }
            ctManager.LoadConfiguration();
            // Only the Display set is needed here. Item data is read-only output, so edit
            // restrictions have no effect on what is returned.
            List<string> deniedFields = 
                ctManager.GetDeniedFields
                (
                    currentWeb.CurrentUser, 
                    SCPPermissionMode.Display, 
                    "", 
                    false
                );
            // With nothing hidden for this user, the caller's viewFields go to the base service
            // unchanged.
            if ((deniedFields == null || deniedFields.Count == 0))
            {
                if (isOpenWeb && currentWeb != null)
                {
                    currentWeb.Dispose();
                }
                return base.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
            }

            // This is always true at this point, because the null case returned just above.
            if (deniedFields != null)
            {
                XmlDocument xmlDoc = new XmlDocument();

                // When the caller names its own ViewFields, only references to denied fields are
                // removed. Every other requested field stays in the request.
                if (viewFields != null)
                {
                    xmlDoc.LoadXml(viewFields.OuterXml);
                    // The first child of the reparsed document is taken to be the ViewFields
                    // element. Its child nodes are treated as FieldRef entries.
                    XmlNode viewFieldsNode = xmlDoc.FirstChild;
                    if (viewFieldsNode != null)
                    {
                        XmlNodeList viewFieldReferenceNodeList = viewFieldsNode.ChildNodes;
                        // Removing from a live ChildNodes list shifts later indices, so the loop
                        // runs from the end. For example, with children [A, B, C] and B denied,
                        // removing index 1 leaves A at index 0 for the next step.
                        for (int i = viewFieldReferenceNodeList.Count - 1; i >= 0; i--)
                        {
                            XmlAttribute fieldNameAttribute = viewFieldReferenceNodeList[i].Attributes["Name"];
                            if (fieldNameAttribute != null)
                            {
                                // The Name attribute is compared exactly against internal names in
                                // the denied list. A FieldRef with no Name attribute is kept.
                                if (deniedFields.Contains(fieldNameAttribute.Value))
                                {
                                    viewFieldsNode.RemoveChild(viewFieldReferenceNodeList[i]);
                                }
                            }
                        }
                        // The caller's SoapXmlElement is overwritten in place. The object passed
                        // to the base call below is the same object the client sent.
                        viewFields.OuterXml = xmlDoc.OuterXml;
                    }
                }
                else
                {
                    // When no ViewFields were sent, an explicit list is built from every list
                    // field except the denied ones, so the base service does not fall back to its
                    // default field set.
                    xmlDoc = new XmlDocument();
                    XmlNode viewFieldsNode = xmlDoc.CreateElement("ViewFields");
                    XmlNode viewFieldReferenceNode;
                    XmlAttribute viewFieldReferenceNameAttribute;
                    // For example, with list fields Title, Salary and Status and only Salary
                    // denied, the result is <ViewFields><FieldRef Name="Title"/><FieldRef
                    // Name="Status"/></ViewFields>.
                    foreach (SPField listField in ctManager.List.Fields)
                    {
                        if (!deniedFields.Contains(listField.InternalName))
                        {
                            viewFieldReferenceNode = xmlDoc.CreateElement("FieldRef");
                            viewFieldReferenceNameAttribute = xmlDoc.CreateAttribute("Name");
                            viewFieldReferenceNameAttribute.Value = listField.InternalName;
                            viewFieldReferenceNode.Attributes.Append(viewFieldReferenceNameAttribute);
                            viewFieldsNode.AppendChild(viewFieldReferenceNode);
                        }
                    }
                    // The ViewFields element becomes the document root only after all FieldRef
                    // children are attached. The serialized text then holds the complete list.
                    xmlDoc.AppendChild(viewFieldsNode);

                    // A new SoapXmlElement replaces the null argument, and only the local
                    // parameter is reassigned.
                    viewFields = new SoapXmlElement();
                    viewFields.OuterXml = xmlDoc.OuterXml;
                }
            }
            // The opened web is released before the base call, since nothing after this point uses
            // currentWeb.
            if (isOpenWeb && currentWeb != null)
            {
                currentWeb.Dispose();
            }
            SoapXmlElement itemData = base.GetListItems(listName, viewName, query, viewFields, rowLimit, queryOptions, webID);
            return itemData;
        }

        /// <summary>
        /// Returns the schema of the specified list.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <returns>If successful, returns an XML element that contains the list and field definitions of the list.</returns>
        [WebMethod]
        public SoapXmlElement GetList(string listName)
        {
            // As in GetListAndView, the base schema is fetched first and returned unchanged on
            // every path that skips filtering.
            SoapXmlElement listInfo = base.GetList(listName);
            if (!IsSCPInstalled)
            {
                return listInfo;
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return listInfo;
            }
            try
            {
                string listInfoXml = listInfo.OuterXml;
                SPWeb currentWeb;
                bool isOpenWeb = false;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(listInfoXml);
                // The WebId on the List element picks the web that the permissions are read from,
                // the same way GetListAndView does.
                XmlNode listNode = xmlDoc.SelectSingleNode("//List");
                XmlAttribute webIdAttribute = null;
                if (listNode != null)
                {
                    webIdAttribute = listNode.Attributes["WebId"];
                }
                if (webIdAttribute == null)
                {
                    currentWeb = SPContext.Current.Web;
                }
                else if (webIdAttribute.Value == string.Empty)
                {
                    currentWeb = SPContext.Current.Web;
                }
                else
                {
                    SPSite currentSite = SPContext.Current.Site;
                    currentWeb = currentSite.OpenWeb(new Guid(webIdAttribute.Value));
                    isOpenWeb = true;
                }

                ContentTypeManager ctManager;
                Guid listId;
                if (ParameterValidator.IsGuid(listName, out listId))
                {
                    ctManager = new ContentTypeManager(currentWeb, listId);
                }
                else
                {
                    ctManager = new ContentTypeManager(currentWeb, listName);
                }
                // Each early return here disposes a web opened above before handing back the base
                // schema.
                if (!ctManager.Enabled)
                {
                    if (isOpenWeb && currentWeb != null)
                    {
                        currentWeb.Dispose();
                    }
                    return listInfo;
                }
                else if (Trial.Expired())
                {
                    if (isOpenWeb && currentWeb != null)
                    {
                        currentWeb.Dispose();
                    }
                    return listInfo;
                }
                ctManager.LoadConfiguration();
                // Display mode gives the fields to mark Hidden in the schema.
                List<string> deniedFields =
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Display, 
                        "", 
                        false
                    );

                // Edit mode gives the fields to mark ReadOnly and Sealed, excluding any that are
                // already hidden.
                List<string> disabledFields =
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Edit, 
                        "", 
                        false
                    );
                if (deniedFields == null || deniedFields.Count == 0)
                {
                    if (disabledFields == null || disabledFields.Count == 0)
                    {
                        if (isOpenWeb && currentWeb != null)
                        {
                            currentWeb.Dispose();
                        }
                        return listInfo;
                    }
                }
                // Unlike GetListAndView, only the Fields element is rewritten. ViewFields are not
                // touched by this method.
                XmlNode fieldsNode = xmlDoc.SelectSingleNode("//Fields");
                XmlAttribute hiddenAttribute;
                XmlAttribute readOnlyAttribute;
                XmlAttribute sealedAttribute;
                if (fieldsNode != null)
                {
                    if (deniedFields != null)
                    {
                        //hide the denied columns
                        foreach (string fieldInternalName in deniedFields)
                        {
                            // The // prefix makes each lookup start at the document root, so the
                            // first Field with that Name anywhere in the schema is the one
                            // changed.
                            XmlNode fieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                            if (fieldNode != null)
                            {
                                hiddenAttribute = fieldNode.Attributes["Hidden"];
                                if (hiddenAttribute == null)
                                {
                                    hiddenAttribute = xmlDoc.CreateAttribute("Hidden");
                                    hiddenAttribute.Value = "TRUE";
                                    fieldNode.Attributes.Append(hiddenAttribute);
                                }
                                else if (hiddenAttribute.Value != "TRUE")
                                {
                                    hiddenAttribute.Value = "TRUE";
                                }
                            }
                        }
                    }
                    if (disabledFields != null)
                    {
                        //disable the columns
                        foreach (string fieldInternalName in disabledFields)
                        {
                            // Fields already hidden are skipped, so a column in both sets ends up
                            // with only Hidden="TRUE".
                            if (deniedFields == null || (deniedFields != null && !deniedFields.Contains(fieldInternalName)))
                            {
                                XmlNode fieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                                if (fieldNode != null)
                                {
                                    readOnlyAttribute = fieldNode.Attributes["ReadOnly"];
                                    if (readOnlyAttribute == null)
                                    {
                                        readOnlyAttribute = xmlDoc.CreateAttribute("ReadOnly");
                                        readOnlyAttribute.Value = "TRUE";
                                        fieldNode.Attributes.Append(readOnlyAttribute);
                                    }
                                    else if (readOnlyAttribute.Value != "TRUE")
                                    {
                                        readOnlyAttribute.Value = "TRUE";
                                    }
                                    
                                    sealedAttribute = fieldNode.Attributes["Sealed"];
                                    if (sealedAttribute == null)
                                    {
                                        sealedAttribute = xmlDoc.CreateAttribute("Sealed");
                                        sealedAttribute.Value = "TRUE";
                                        fieldNode.Attributes.Append(sealedAttribute);
                                    }
                                    else if (sealedAttribute.Value != "TRUE")
                                    {
                                        sealedAttribute.Value = "TRUE";
                                    }
                                }
                            }
                        }
                    }
                }
                // The edited XML is copied back into the same element that was obtained from the
                // base call.
                listInfo.OuterXml = xmlDoc.OuterXml;
                if (isOpenWeb && currentWeb != null)
                {
                    currentWeb.Dispose();
                }
            }
            catch (Exception ex)
            {
                logger.Unexpected("GetList() - Unexpected error occurred. ", ex);
            }
            // Success and failure both reach this return. After a failure before the copy-back,
            // listInfo still holds the base schema unchanged.
            return listInfo;
        }

        /// <summary>
        /// Returns a Changes XML element describing changed items in a SharePoint list.
        /// </summary>
        /// <param name="listName">The GUID of the list, in curly brackets, or the list display name.</param>
        /// <param name="viewFields">An XML element that contains a CAML ViewFields element that indicates the fields of each list item to return.</param>
        /// <param name="since">An XML element that specifies the time used to construct the state of the list. List items added or deleted after the specified time are returned in the ListItemCollection element, with appropriate change IDs, in ascending change ID order. </param>
        /// <param name="contains">An XML element that contains a CAML Contains element that is used to specify blog postings to which the returned items must refer.</param>
        /// <returns>An XML element describing the changed list items.</returns>
        /// <remarks>
        /// Soap Method:
        /// http://msdn.microsoft.com/en-us/library/websvclists.lists.getlistitemchanges.aspx
        /// </remarks>
        [WebMethod]
        public SoapXmlElement GetListItemChanges
            (
                string listName,
                SoapXmlElement viewFields,
                string since,
                SoapXmlElement contains
            )
        {
            // This method filters in both directions. It trims the requested ViewFields before the
            // base call and then marks the Fields in the response.
            if (!IsSCPInstalled)
            {
                return base.GetListItemChanges(listName, viewFields, since, contains);
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return base.GetListItemChanges(listName, viewFields, since, contains);
            }
            try
            {
                // Permissions are always evaluated against the context web here. There is no web
                // id argument to select another site.
                SPWeb currentWeb = SPContext.Current.Web;

                ContentTypeManager ctManager;
                Guid listId;
                if (ParameterValidator.IsGuid(listName, out listId))
                {
                    ctManager = new ContentTypeManager(currentWeb, listId);
                }
                else
                {
                    ctManager = new ContentTypeManager(currentWeb, listName);
                }
                if (!ctManager.Enabled)
                {
                    return base.GetListItemChanges(listName, viewFields, since, contains);
                }
                else if (Trial.Expired())
                {
                    return base.GetListItemChanges(listName, viewFields, since, contains);
                }
                ctManager.LoadConfiguration();
                List<string> deniedFields = 
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Display, 
                        "", 
                        false
                    );

                List<string> disabledFields = 
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Edit, 
                        "", 
                        false
                    );
                // The rest of the method runs if either set has entries. For example, with no
                // hidden fields but one read-only field, the request is passed on unfiltered and
                // only the response schema is marked.
                if ((deniedFields == null || deniedFields.Count == 0))
                {
                    if (disabledFields == null || disabledFields.Count == 0)
                    {
                        return base.GetListItemChanges(listName, viewFields, since, contains);
                    }
                }
                // deniedFields can be non-null but empty here. In that case no FieldRef is
                // removed, and a missing ViewFields is rebuilt listing every list field.
                if (deniedFields != null)
                {
                    XmlDocument xmlDoc;
                    // A missing ViewFields is replaced by an explicit list of every field that is
                    // not denied, built the same way as in GetListItems.
                    if (viewFields == null)
                    {
                        xmlDoc = new XmlDocument();
                        XmlNode viewFieldsNode = xmlDoc.CreateElement("ViewFields");
                        XmlNode viewFieldReferenceNode;
                        XmlAttribute viewFieldReferenceNameAttribute;
                        foreach (SPField listField in ctManager.List.Fields)
                        {
                            if (!deniedFields.Contains(listField.InternalName))
                            {
                                viewFieldReferenceNode = xmlDoc.CreateElement("FieldRef");
                                viewFieldReferenceNameAttribute = xmlDoc.CreateAttribute("Name");
                                viewFieldReferenceNameAttribute.Value = listField.InternalName;
                                viewFieldReferenceNode.Attributes.Append(viewFieldReferenceNameAttribute);
                                viewFieldsNode.AppendChild(viewFieldReferenceNode);
                            }
                        }
                        xmlDoc.AppendChild(viewFieldsNode);

                        viewFields = new SoapXmlElement();
                        viewFields.OuterXml = xmlDoc.OuterXml;
                    }
                    else
                    {
                        xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(viewFields.OuterXml);
                        XmlNode viewFieldsNode = xmlDoc.FirstChild;
                        if (viewFieldsNode != null)
                        {
                            XmlNodeList viewFieldReferenceNodeList = viewFieldsNode.ChildNodes;
                            // The loop runs backwards so that removing a denied FieldRef does not
                            // shift the indices still to be visited.
                            for (int i = viewFieldReferenceNodeList.Count - 1; i >= 0; i--)
                            {
                                XmlAttribute fieldNameAttribute = viewFieldReferenceNodeList[i].Attributes["Name"];
                                if (fieldNameAttribute != null)
                                {
                                    if (deniedFields.Contains(fieldNameAttribute.Value))
                                    {
                                        viewFieldsNode.RemoveChild(viewFieldReferenceNodeList[i]);
                                    }
                                }
                            }
                            // The client's SoapXmlElement is rewritten in place, so the base call
                            // below and any fallback call see the trimmed list.
                            viewFields.OuterXml = xmlDoc.OuterXml;
                        }
                    }
                }
                
                // The base service runs with the filtered ViewFields. Its response is then
                // reparsed so the schema part can be marked.
                SoapXmlElement updatedListItems = base.GetListItemChanges(listName, viewFields, since, contains);
                string updatedListItemsXml = updatedListItems.OuterXml;
                XmlDocument updatedListItemsXmlDoc = new XmlDocument();
                updatedListItemsXmlDoc.LoadXml(updatedListItemsXml);
                // The search for the response's Fields element runs from the document root. If
                // there is none, the response is returned with only the request-side filtering
                // applied.
                XmlNode fieldsNode = updatedListItemsXmlDoc.SelectSingleNode("//Fields");
                XmlNode disabledFieldNode;
                XmlAttribute hiddenAttribute;
                XmlAttribute readOnlyAttribute;
                XmlAttribute sealedAttribute;
                if (fieldsNode != null)
                {
                    if (deniedFields != null)
                    {
                        //hide the denied columns
                        foreach (string fieldInternalName in deniedFields)
                        {
                            // Hidden is forced to TRUE on the first matching Field anywhere in the
                            // response, for each denied name.
                            XmlNode fieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                            if (fieldNode != null)
                            {
                                hiddenAttribute = fieldNode.Attributes["Hidden"];
                                if (hiddenAttribute == null)
                                {
                                    hiddenAttribute = updatedListItemsXmlDoc.CreateAttribute("Hidden");
                                    hiddenAttribute.Value = "TRUE";
                                    fieldNode.Attributes.Append(hiddenAttribute);
                                }
                                else if (hiddenAttribute.Value != "TRUE")
                                {
                                    hiddenAttribute.Value = "TRUE";
                                }
                            }
                        }
                    }
                    if (disabledFields != null)
                    {
                        //disable the columns
                        foreach (string fieldInternalName in disabledFields)
                        {
                            // Fields already hidden are skipped, so ReadOnly and Sealed are added
                            // only to fields the user can see but not edit.
                            if (deniedFields == null || (deniedFields != null && !deniedFields.Contains(fieldInternalName)))
                            {
                                disabledFieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                                if (disabledFieldNode != null)
                                {
                                    readOnlyAttribute = disabledFieldNode.Attributes["ReadOnly"];
                                    if (readOnlyAttribute == null)
                                    {
                                        readOnlyAttribute = updatedListItemsXmlDoc.CreateAttribute("ReadOnly");
                                        readOnlyAttribute.Value = "TRUE";
                                        disabledFieldNode.Attributes.Append(readOnlyAttribute);
                                    }
                                    else if (readOnlyAttribute.Value != "TRUE")
                                    {
                                        readOnlyAttribute.Value = "TRUE";
                                    }

                                    sealedAttribute = disabledFieldNode.Attributes["Sealed"];
                                    if (sealedAttribute == null)
                                    {
                                        sealedAttribute = updatedListItemsXmlDoc.CreateAttribute("Sealed");
                                        sealedAttribute.Value = "TRUE";
                                        disabledFieldNode.Attributes.Append(sealedAttribute);
                                    }
                                    else if (sealedAttribute.Value != "TRUE")
                                    {
                                        sealedAttribute.Value = "TRUE";
                                    }
                                }
                            }
                        }
                    }
                }
                // The marked XML replaces the content of the element returned by the base service,
                // and that element is what the caller receives.
                updatedListItems.OuterXml = updatedListItemsXmlDoc.OuterXml;
                return updatedListItems;
            }
            catch (Exception ex)
            {
                logger.Unexpected("GetListItemChanges() - Unexpected error occurred. ", ex);
            }
            // After a logged exception, the base service is called again with viewFields as it
            // stands. That includes any trimming already written into the caller's element.
            return base.GetListItemChanges(listName, viewFields, since, contains);
        }

        /// <summary>
        /// Returns a Changes XML element describing changed items in a SharePoint list. Unlike GetListItemChanges, GetListItemChangesSinceToken includes a token that identifies the state of the list at the moment clients are accessing it and provides change IDs for tracking changes to the list. GetListItemChangesSinceToken also allows the result set size to be limited for easier navigation of the result.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <param name="viewName">The internal name of the view.</param>
        /// <param name="query">A CAML query to relay in the method.</param>
        /// <param name="viewFields">An XML element that contains a CAML ViewFields element that indicates the list fields of each list item to return.</param>
        /// <param name="rowLimit">The maximum number of rows returned by the method. The default is unlimited.</param>
        /// <param name="queryOptions">A CAML QueryOptions element to pass to the method.</param>
        /// <param name="changeToken">A string containing the date and time of when the collection was previously queried, used to construct the state of the list. If ChangeToken is "" or null, and queryOptions does not specify otherwise, all list items will be returned.</param>
        /// <param name="contains">An XML element that contains a CAML Contains element that indicates a matching value.</param>
        /// <returns>An XML element that contains a collection of rows representing changes in the requested list.</returns>
        /// <remarks>
        /// Soap Method:
        /// http://msdn.microsoft.com/en-us/library/websvclists.lists.getlistitemchangessincetoken.aspx
        /// </remarks>
        [WebMethod]
        public SoapXmlElement GetListItemChangesSinceToken
            (
                string listName,
                string viewName,
                SoapXmlElement query,
                SoapXmlElement viewFields,
                string rowLimit,
                SoapXmlElement queryOptions,
                string changeToken,
                SoapXmlElement contains
            )
        {
            // The flow matches GetListItemChanges: trim ViewFields, call the base service once,
            // then mark the Fields element of the response.
            if (!IsSCPInstalled)
            {
                return base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
            }
            try
            {
                // Permissions are evaluated against the context web. No web id is taken from the
                // arguments or the response.
                SPWeb currentWeb = SPContext.Current.Web;

                ContentTypeManager ctManager;
                Guid listId;
                if (ParameterValidator.IsGuid(listName, out listId))
                {
                    ctManager = new ContentTypeManager(currentWeb, listId);
                }
                else
                {
                    ctManager = new ContentTypeManager(currentWeb, listName);
                }
                if (!ctManager.Enabled)
                {
                    return base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
                }
                else if (Trial.Expired())
                {
                    return base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
                }
                ctManager.LoadConfiguration();
                List<string> deniedFields = 
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Display, 
                        "", 
                        false
                    );

                List<string> disabledFields = 
                    ctManager.GetDeniedFields
                    (
                        currentWeb.CurrentUser, 
                        SCPPermissionMode.Edit, 
                        "", 
                        false
                    );
                // The method continues if either the display set or the edit set has entries, as
                // in GetListItemChanges.
                if (deniedFields == null || deniedFields.Count == 0)
                {
                    if (disabledFields == null || disabledFields.Count == 0)
                    {
                        return base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
                    }
                }
                // A missing ViewFields is rebuilt from every list field that is not denied. A
                // supplied one has its denied FieldRef entries removed in place.
                if (deniedFields != null)
                {
                    XmlDocument xmlDoc;
                    if (viewFields == null)
                    {
                        xmlDoc = new XmlDocument();
                        XmlNode viewFieldsNode = xmlDoc.CreateElement("ViewFields");
                        XmlNode viewFieldReferenceNode;
                        XmlAttribute viewFieldReferenceNameAttribute;
                        foreach (SPField listField in ctManager.List.Fields)
                        {
                            if (!deniedFields.Contains(listField.InternalName))
                            {
                                viewFieldReferenceNode = xmlDoc.CreateElement("FieldRef");
                                viewFieldReferenceNameAttribute = xmlDoc.CreateAttribute("Name");
                                viewFieldReferenceNameAttribute.Value = listField.InternalName;
                                viewFieldReferenceNode.Attributes.Append(viewFieldReferenceNameAttribute);
                                viewFieldsNode.AppendChild(viewFieldReferenceNode);
                            }
                        }
                        xmlDoc.AppendChild(viewFieldsNode);

                        viewFields = new SoapXmlElement();
                        viewFields.OuterXml = xmlDoc.OuterXml;
                    }
                    else
                    {
                        xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(viewFields.OuterXml);
                        XmlNode viewFieldsNode = xmlDoc.FirstChild;
                        if (viewFieldsNode != null)
                        {
                            XmlNodeList viewFieldReferenceNodeList = viewFieldsNode.ChildNodes;
                            // The backward walk keeps indices valid while FieldRef children are
                            // removed from the live ChildNodes list.
                            for (int i = viewFieldReferenceNodeList.Count - 1; i >= 0; i--)
                            {
                                XmlAttribute fieldNameAttribute = viewFieldReferenceNodeList[i].Attributes["Name"];
                                if (fieldNameAttribute != null)
                                {
                                    if (deniedFields.Contains(fieldNameAttribute.Value))
                                    {
                                        viewFieldsNode.RemoveChild(viewFieldReferenceNodeList[i]);
                                    }
                                }
                            }
                            viewFields.OuterXml = xmlDoc.OuterXml;
                        }
                    }
                }
                // The change token, query, options and row limit pass through unchanged. Only
                // viewFields may differ from what the client sent.
                SoapXmlElement updatedListItems = base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
                string updatedListItemsXml = updatedListItems.OuterXml;
                XmlDocument updatedListItemsXmlDoc = new XmlDocument();
                updatedListItemsXmlDoc.LoadXml(updatedListItemsXml);
                // Only the first Fields element in the response is used as the lookup context. The
                // // paths below still search the whole document.
                XmlNode fieldsNode = updatedListItemsXmlDoc.SelectSingleNode("//Fields");
                XmlNode disabledFieldNode;
                XmlAttribute hiddenAttribute;
                XmlAttribute readOnlyAttribute;
                XmlAttribute sealedAttribute;
                if (fieldsNode != null)
                {
                    if (deniedFields != null)
                    {
                        //hide the denied columns
                        foreach (string fieldInternalName in deniedFields)
                        {
                            XmlNode fieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                            if (fieldNode != null)
                            {
                                hiddenAttribute = fieldNode.Attributes["Hidden"];
                                if (hiddenAttribute == null)
                                {
                                    hiddenAttribute = updatedListItemsXmlDoc.CreateAttribute("Hidden");
                                    hiddenAttribute.Value = "TRUE";
                                    fieldNode.Attributes.Append(hiddenAttribute);
                                }
                                else if (hiddenAttribute.Value != "TRUE")
                                {
                                    hiddenAttribute.Value = "TRUE";
                                }
                            }
                        }
                    }
                    if (disabledFields != null)
                    {
                        //disable the columns
                        foreach (string fieldInternalName in disabledFields)
                        {
                            // Fields that are already hidden get no ReadOnly or Sealed attributes,
                            // so hiding takes precedence over disabling.
                            if (deniedFields == null || (deniedFields != null && !deniedFields.Contains(fieldInternalName)))
                            {
                                disabledFieldNode = fieldsNode.SelectSingleNode(string.Format("//Field[@Name='{0}']", fieldInternalName));
                                if (disabledFieldNode != null)
                                {
                                    readOnlyAttribute = disabledFieldNode.Attributes["ReadOnly"];
                                    if (readOnlyAttribute == null)
                                    {
                                        readOnlyAttribute = updatedListItemsXmlDoc.CreateAttribute("ReadOnly");
                                        readOnlyAttribute.Value = "TRUE";
                                        disabledFieldNode.Attributes.Append(readOnlyAttribute);
                                    }
                                    else if (readOnlyAttribute.Value != "TRUE")
                                    {
                                        readOnlyAttribute.Value = "TRUE";
                                    }

                                    sealedAttribute = disabledFieldNode.Attributes["Sealed"];
                                    if (sealedAttribute == null)
                                    {
                                        sealedAttribute = updatedListItemsXmlDoc.CreateAttribute("Sealed");
                                        sealedAttribute.Value = "TRUE";
                                        disabledFieldNode.Attributes.Append(sealedAttribute);
                                    }
                                    else if (sealedAttribute.Value != "TRUE")
                                    {
                                        sealedAttribute.Value = "TRUE";
                                    }
                                }
                            }
                        }
                    }
                }
                // The marked response is written back into the element returned by the base
                // service.
                updatedListItems.OuterXml = updatedListItemsXmlDoc.OuterXml;
                return updatedListItems;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, while the other methods pass the
                // exception object itself to the logger.
                logger.Unexpected("GetListItemChangesSinceToken() error: " + ex.Message);
            }
            // The fallback base call uses viewFields as it stands after any trimming that ran
            // before the error.
            return base.GetListItemChangesSinceToken(listName, viewName, query, viewFields, rowLimit, queryOptions, changeToken, contains);
        }

        /// <summary>
        /// Performs a series of updates that add to, delete, or replace a list item collection.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <param name="updates">An XML element that contains a Batch element that defines the updates</param>
        /// <returns>If the batch succeeds, returns an XML element that contains a Results element that contains the result of the attempts to apply updates, as well as the documents for which updates were attempted.</returns>
        /// <remarks>
        /// Soap method:
        /// http://msdn.microsoft.com/en-us/library/websvclists.lists.updatelistitems.aspx
        /// </remarks>
        [WebMethod]
        public SoapXmlElement UpdateListItems(string listName, SoapXmlElement updates)
        {
            if (!IsSCPInstalled)
            {
                return base.UpdateListItems(listName, updates);
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return base.UpdateListItems(listName, updates);
            }
            // filteringRequired stays false until the user is known to have protected fields. The
            // catch block uses it to decide whether to rethrow or fall through to an unfiltered
            // update.
            bool filteringRequired = false;
            try
            {
                // The batch text is read at the start, so a null updates element throws while
                // filteringRequired is still false. That exception is logged and the base call
                // follows.
                string updatesXml = updates.OuterXml;
                
                SPWeb web = SPContext.Current.Web;

                ContentTypeManager ctManager;
                Guid listId;
                if (ParameterValidator.IsGuid(listName, out listId))
                {
                    ctManager = new ContentTypeManager(web, listId);
                }
                else
                {
                    ctManager = new ContentTypeManager(web, listName);
                }
                if (!ctManager.Enabled)
                {
                    if (web != null)
                    {
                        web.Dispose();
                    }
                    return base.UpdateListItems(listName, updates);
                }
                else if (Trial.Expired())
                {
                    if (web != null)
                    {
                        web.Dispose();
                    }
                    return base.UpdateListItems(listName, updates);
                }
                ctManager.LoadConfiguration();
                // Display-denied fields may not be written either. Their assignments are removed
                // from the batch.
                List<string> deniedFields =
                    ctManager.GetDeniedFields
                    (
                        web.CurrentUser,
                        SCPPermissionMode.Display,
                        "",
                        false
                    );

                // Edit-denied fields are visible but not writable, so their assignments are also
                // removed.
                List<string> disabledFields =
                    ctManager.GetDeniedFields
                    (
                        web.CurrentUser,
                        SCPPermissionMode.Edit,
                        "",
                        false
                    );
                // With neither set populated, the batch goes through unmodified.
                if (deniedFields == null || deniedFields.Count == 0)
                {
                    if (disabledFields == null || disabledFields.Count == 0)
                    {
                        if (web != null)
                        {
                            web.Dispose();
                        }
                        return base.UpdateListItems(listName, updates);
                    }
                }
                // From here on any exception is rethrown, so a batch that needed filtering is
                // never sent unfiltered to the base service.
                filteringRequired = true;
                // The list id is captured before the elevated delegate runs, so the elevated web
                // can look up the same list by id.
                Guid protectedListId = ctManager.List.ID;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(updatesXml);

                // Only a root whose first child is a Method element is edited. Any other shape
                // skips the filtering block, and the batch reaches the base call as sent.
                if (xmlDoc.FirstChild != null && xmlDoc.FirstChild.FirstChild != null && xmlDoc.FirstChild.FirstChild.Name == "Method")
                {
                    // The field definitions are read through a separately opened site and web
                    // under elevated privileges, so the Hidden and ReadOnlyField checks do not
                    // depend on the caller's rights on the list. The using blocks dispose both
                    // objects.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPSite elevatedSite = new SPSite(SPContext.Current.Site.ID))
                        {
                            using (SPWeb elevatedWeb = elevatedSite.OpenWeb(web.ID))
                            {
                                SPList list = elevatedWeb.Lists[protectedListId];
                                // Method elements may be removed from the batch, so they are
                                // walked from the last index down to keep the remaining indices
                                // valid.
                                for (int i = xmlDoc.FirstChild.ChildNodes.Count - 1; i >= 0; i--)
                                {
                                    XmlNode methodNode = xmlDoc.FirstChild.ChildNodes[i];
                                    if (methodNode != null)
                                    {
                                        bool addMethodInfo = false;
                                        XmlAttribute cmdAttribute = methodNode.Attributes["Cmd"];
                                        if (cmdAttribute != null)
                                        {
                                            // Only Update and New commands, in any letter case,
                                            // are filtered. Delete and any other Cmd value pass
                                            // through with all their child elements.
                                            if (cmdAttribute.Value.ToLower().Equals("update") || cmdAttribute.Value.ToLower().Equals("new"))
                                            {
                                                addMethodInfo = true;
                                            }
                                        }
                                        if (addMethodInfo)
                                        {
                                            // fieldCount starts at the number of child nodes and
                                            // is decreased for every assignment that is removed or
                                            // targets a hidden or read-only field. The result is
                                            // the number of writable assignments that remain.
                                            int fieldCount = methodNode.ChildNodes.Count;
                                            for (int j = methodNode.ChildNodes.Count - 1; j >= 0; j--)
                                            {
                                                XmlNode fieldAssignment = methodNode.ChildNodes[j];
                                                // Child nodes without a Name attribute are left in
                                                // place and still count toward fieldCount.
                                                XmlAttribute fieldNameAttribute = fieldAssignment.Attributes == null ? null : fieldAssignment.Attributes["Name"];
                                                if (fieldNameAttribute == null)
                                                {
                                                    continue;
                                                }
                                                string fieldName = fieldNameAttribute.Value;
                                                bool fieldRemoved = false;
                                                bool remove = false;
                                                // A denied field's assignment is removed.
                                                // fieldRemoved then stops the disabled check below
                                                // from removing the same node and decreasing the
                                                // count a second time.
                                                if (deniedFields != null && deniedFields.Contains(fieldName))
                                                {
                                                    methodNode.RemoveChild(fieldAssignment);
                                                    fieldRemoved = true;
                                                    remove = true;
                                                    fieldCount--;
                                                }
                                                if (disabledFields != null && disabledFields.Contains(fieldName) && !fieldRemoved)
                                                {
                                                    methodNode.RemoveChild(fieldAssignment);
                                                    remove = true;
                                                    fieldCount--;
                                                }
                                                // Assignments that are kept but target hidden or
                                                // read-only fields, such as system columns, stay in
                                                // the batch but do not count as writable.
                                                if (!remove)
                                                {
                                                    try
                                                    {
                                                        // If the name is not a field of the list, the lookup
                                                        // throws and the exception is swallowed. Such an
                                                        // assignment still counts as writable.
                                                        SPField field = list.Fields.GetFieldByInternalName(fieldName);
                                                        if (field.Hidden || field.ReadOnlyField)
                                                        {
                                                            fieldCount--;
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                            }
                                            // For example, a method with three assignments, one
                                            // denied, one disabled and one to a read-only field,
                                            // ends with fieldCount 0 and is removed from the batch
                                            // entirely.
                                            if (fieldCount < 1)
                                            {
                                                //do not update anything if no writable field assignment is left
                                                //this prevents creating new versions when the list item is modified
                                                //this also prevents creation of new list items without having any field values set
                                                xmlDoc.FirstChild.RemoveChild(methodNode);
                                            }
                                        }
                                    }
                                }
                                // The filtered batch is written into the caller's updates element,
                                // which is the object the final base call receives.
                                updates.OuterXml = xmlDoc.OuterXml;
                            }
                        }
                    });
                }
                if (web != null)
                {
                    web.Dispose();
                }
                
            }
            catch (Exception ex)
            {
                // The error is always logged. Whether the update proceeds depends on whether
                // filtering had been required at the time of the failure.
                logger.Unexpected("UpdateListItems() - Unexpected error occurred. ", ex);
                if (filteringRequired)
                {
                    // Rethrowing keeps a batch that contains protected fields from reaching the
                    // base service unfiltered.
                    throw;
                }
            }
            // This call receives either the original batch, when no filtering was required, or the
            // batch with protected assignments and empty methods removed.
            SoapXmlElement result = base.UpdateListItems(listName, updates);
            return result;
        }

        /// <summary>
        /// Removes an attachment from the specified list item.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <param name="listItemID">The list item identifier the attachment belongs to.</param>
        /// <param name="url">The URL of the attachment.</param>
        [WebMethod]
        public void DeleteAttachment(string listName, string listItemID, string url)
        {
            if (!IsSCPInstalled)
            {
                base.DeleteAttachment(listName, listItemID, url);
                return;
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                base.DeleteAttachment(listName, listItemID, url);
                return;
            }
            // There is no try block here, so errors from the manager or from the permission
            // lookups leave the method.
            SPWeb web = SPContext.Current.Web;

            ContentTypeManager ctManager;
            Guid listId;
            if (ParameterValidator.IsGuid(listName, out listId))
            {
                ctManager = new ContentTypeManager(web, listId);
            }
            else
            {
                ctManager = new ContentTypeManager(web, listName);
            }
            if (!ctManager.Enabled)
            {
                if (web != null)
                {
                    web.Dispose();
                }
                base.DeleteAttachment(listName, listItemID, url);
                return;
            }
            else if (Trial.Expired())
            {
                if (web != null)
                {
                    web.Dispose();
                }
                base.DeleteAttachment(listName, listItemID, url);
                return;
            }
            ctManager.LoadConfiguration();
            List<string> deniedFields =
                ctManager.GetDeniedFields
                (
                    web.CurrentUser,
                    SCPPermissionMode.Display,
                    "",
                    false
                );

            List<string> disabledFields =
                ctManager.GetDeniedFields
                (
                    web.CurrentUser,
                    SCPPermissionMode.Edit,
                    "",
                    false
                );
            // The web is released before the decision, since only the two field lists are needed
            // from here on.
            if (web != null)
            {
                web.Dispose();
            }
            // Attachments is treated as an ordinary protected field name. If it is in either set,
            // the method returns without calling the base service, and the caller receives no
            // error.
            if ((deniedFields != null && deniedFields.Contains("Attachments")) || (disabledFields != null && disabledFields.Contains("Attachments")))
            {
                //do not try to remove attachments
                //this would result in an error or be useless
                return;
            }
            base.DeleteAttachment(listName, listItemID, url);
        }

        /// <summary>
        /// Attaches an attachment to a specified list item using an array of bytes.
        /// </summary>
        /// <param name="listName">The internal name of the list.</param>
        /// <param name="listItemID">The list item identifier to attach the attachment to.</param>
        /// <param name="fileName">The file name of the attachment.</param>
        /// <param name="attachment">An array of bytes containing the content of the attachment.</param>
        /// <returns>If successful, the method returns a string that contains the URL of the added attachment.</returns>
        [WebMethod]
        public string AddAttachment(string listName, string listItemID, string fileName, byte[] attachment)
        {
            if (!IsSCPInstalled)
            {
                return base.AddAttachment(listName, listItemID, fileName, attachment);
            }
            if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                return base.AddAttachment(listName, listItemID, fileName, attachment);
            }
            // The same gates and permission lookups as DeleteAttachment decide whether the upload
            // reaches the base service.
            SPWeb web = SPContext.Current.Web;

            ContentTypeManager ctManager;
            Guid listId;
            if (ParameterValidator.IsGuid(listName, out listId))
            {
                ctManager = new ContentTypeManager(web, listId);
            }
            else
            {
                ctManager = new ContentTypeManager(web, listName);
            }
            if (!ctManager.Enabled)
            {
                if (web != null)
                {
                    web.Dispose();
                }
                return base.AddAttachment(listName, listItemID, fileName, attachment);
            }
            else if (Trial.Expired())
            {
                if (web != null)
                {
                    web.Dispose();
                }
                return base.AddAttachment(listName, listItemID, fileName, attachment);
            }
            ctManager.LoadConfiguration();
            List<string> deniedFields =
                ctManager.GetDeniedFields
                (
                    web.CurrentUser,
                    SCPPermissionMode.Display,
                    "",
                    false
                );

            List<string> disabledFields =
                ctManager.GetDeniedFields
                (
                    web.CurrentUser,
                    SCPPermissionMode.Edit,
                    "",
                    false
                );
            // A protected Attachments field blocks the upload. The method returns null instead of
            // the attachment URL the base service would give.
            if ((deniedFields != null && deniedFields.Contains("Attachments")) || (disabledFields != null && disabledFields.Contains("Attachments")))
            {
                //do not try to add attachments
                //this would result in an error or be useless
                return null;
            }
            // The base service adds the attachment only when Attachments is in neither the display
            // set nor the edit set for the current user.
            return base.AddAttachment(listName, listItemID, fileName, attachment);
        }
    }
}
