/*
 * Resolves slash-separated lookup paths against SharePoint. It either lists the child nodes under
 * a path as TreeNode XML for browsing, or returns the single value that a complete path points to.
 * The two public entry points copy their arguments into thread-static fields and run a
 * parameterless delegate under SPSecurity.RunWithElevatedPrivileges. That delegate hands the
 * fields to LookupStringParser and stores the answer in another field for the entry point to
 * return. LookupStringParser walks the path one element at a time, remembering the kind of node
 * reached and the site, web, list and item opened so far, so a non-keyword element is read as an
 * ID, property or field name of that node. Paths under BoxFunctions go to a web service client
 * instead, and the helpers at the end build the XML, map field types and decode escaped
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using System.Xml;
using Sysabex.WorkBox.Common.WBXPathParser;

namespace Sysabex.WorkBox.Common
{
    public sealed class WBLookup
    {

        #region public static string GetNodeChildrenXml(string lookupString, Guid siteID, Guid webID, Guid listID)

        /// <summary>
        /// Holds the XML built by GetLookupChildrenXml until GetNodeChildrenXml returns it.
        /// CodeToRunElevated takes no arguments and returns nothing, so inputs and this output
        /// travel through static fields; [ThreadStatic] gives each thread its own copy, so calls
        /// running at the same time on different threads do not read each other's values.
        /// </summary>
        [ThreadStatic]
        private static string _result;

        /// <summary>
        /// Input for GetLookupChildrenXml, set by GetNodeChildrenXml just before the elevated call;
        /// the three Guid fields below carry the site, web and list IDs the same way.
        /// </summary>
        [ThreadStatic]
        private static string _lookupString;

        [ThreadStatic]
        private static Guid _siteID;

        [ThreadStatic]
        private static Guid _webID;

        [ThreadStatic]
        private static Guid _listID;

        /// <summary>
        /// Lists the children of the node that lookupString points to, as XML. Any exception thrown
        /// while resolving is turned into a string starting with "Error: LookupError: ". That
        /// covers a null path, an element that is not a valid GUID where one is expected, or a
        /// missing property. Callers therefore always get a string back and must test for that
        /// prefix instead of catching.
        /// </summary>
        public static string GetNodeChildrenXml(string lookupString, Guid siteID, Guid webID, Guid listID)
        {
            // Reset on every call because the field outlives the call on this thread.
            _result = string.Empty;

            // These assignments must come before the elevated call, since GetLookupChildrenXml
            // reads the fields instead of taking parameters.
            _lookupString = lookupString;
            _siteID = siteID;
            _webID = webID; 
            _listID = listID;

            try
            {
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(GetLookupChildrenXml));
            }
            catch(Exception ex)
            {
                return "Error: LookupError: " + ex.Message;
            }
            return _result;
        }

        #endregion

        #region public static object GetLookupValue(string lookupString, Guid siteID, Guid webID, Guid listID, int itemID)

        /// <summary>
        /// Carries GetLookupValue's answer back out of the elevated delegate.
        /// </summary>
        [ThreadStatic]
        private static object _returnValue;

        /// <summary>
        /// Input for GetLookupValue. It and the ID fields that follow are separate from the
        /// children fields above, so the two entry points never share state.
        /// </summary>
        [ThreadStatic]
        private static string _lookupStringToLookup;

        [ThreadStatic]
        private static Guid _siteIDLookup;

        [ThreadStatic]
        private static Guid _webIDLookup;

        [ThreadStatic]
        private static Guid _listIDLookup;

        [ThreadStatic]
        private static int _itemIDLookup;

        /// <summary>
        /// Returns the single value a complete path resolves to: a field value, a web or list
        /// property, a URL, an item ID, a web service answer, or null. A path ending on a
        /// collection keyword yields that keyword's resource label, and an empty path yields the
        /// root TreeNodeCollection XML string. Unlike GetNodeChildrenXml this method does not
        /// catch, so exceptions reach the caller. itemID is read only on CurrentItem paths.
        /// </summary>
        public static object GetLookupValue(string lookupString, Guid siteID, Guid webID, Guid listID, int itemID)
        {
            _returnValue = null;

            _lookupStringToLookup = lookupString;
            _siteIDLookup = siteID;
            _webIDLookup = webID;
            _listIDLookup = listID;
            _itemIDLookup = itemID;

            SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(GetLookupValue));

            return _returnValue;
        }

        #endregion

        #region private static void GetLookupChildrenXml()

        private static void GetLookupChildrenXml()
        {
            // SPContext.Current still refers to the request, so this is the user who made the call
            // even though the code now runs elevated. The parser uses this user to filter the webs
            // listed by ManageWeb and the lists listed by ManageLists.
            SPUser currentUser = SPContext.Current.Web.CurrentUser;

            // Every return the parser can reach with ChildrenXml is a string, so ToString only
            // passes the XML through.
            _result = WBLookup.LookupStringParser(WBLookupQuestionType.ChildrenXml, _lookupString, _siteID, _webID, _listID, -1, currentUser).ToString();
        }

        #endregion

        #region private static void GetLookupValue()

        private static void GetLookupValue()
        {
            // Null is passed for the user because every read of userWithPermissions sits inside a
            // ChildrenXml branch, and this call never enters one.
            _returnValue = WBLookup.LookupStringParser(WBLookupQuestionType.Value, _lookupStringToLookup, _siteIDLookup, _webIDLookup, _listIDLookup, _itemIDLookup, null);
        }

        #endregion

        #region private static object LookupStringParser(WBLookupQuestionType questionType, string lookupString, Guid siteID, Guid webID, Guid listID, int itemID, SPUser userWithPermissions)

        /// <summary>
        /// Rozwiązuje ścieżkę w postaci XPath i zwraca odpowiadającą jej data box szukaną w odpowiedniej składowej kolekcji.
        /// </summary>
        /// <param name="lookupString">Ścieżka do pola, składnia XPath, np Site/Web[]/List[]/ListParameterCollection/ID,</param>
        /// <param name="siteID">Pierwszy site w ścieżce.</param>
        /// <param name="webID">Drugi web w ścieżce</param>
        /// <param name="listID">Ewentualna lista podana jako parametr do parsera.</param>
        /// <param name="itemID">Ewentualny element listy podany jako parametr do parsera</param>
        /// <param name="userWithPermissions">Obiekt użytkownika</param>
        /// <returns>Wartość zwracania jesli nie wybrany element drzewa to odwołanie do pola w elemencie.</returns>
        private static object LookupStringParser(WBLookupQuestionType questionType, string lookupString, Guid siteID, Guid webID, Guid listID, int itemID, SPUser userWithPermissions)
        {
            // Splits the path into elements such as SharePoint, SiteCollection, a site GUID,
            // WebCollection, a web GUID, ListCollection, a list GUID, and then a parameter,
            // column, content type or ListItem[...] filter. Bracketed arguments stay attached to
            // their element.
            List<string> lookupStringElements = ConvertLookupStringIntoSemicolonSeparateElementsList(lookupString);

            // This is -1 for an empty path, which the check below answers with the two root nodes
            // whatever questionType is.
            var lookupStringLastElementIndex = lookupStringElements.Count - 1;

            // Accumulates TreeNode elements for a ChildrenXml answer. The loop appends to it only
            // while handling the last element, and the result is wrapped in TreeNodeCollection
            // after the loop.
            var responseOpenCurrent = string.Empty;

            if (lookupStringLastElementIndex < 0)
            {
                responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.SharePoint, WBLookupTreeNodeType.SharePoint, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.BoxFunctions, WBLookupTreeNodeType.BoxFunctions, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                return CreateTreeNodeCollection(responseOpenCurrent);
            }

            // Kind of node the previous element reached. When the current element is not a
            // keyword, this decides whether it is read as a site GUID, web GUID, list GUID,
            // property name, column, content type or field. It starts at SharePoint, which no
            // Uknown branch acts on, so an unrecognised first element is skipped.
            WBLookupTreeNodeType searchedNodeType = WBLookupTreeNodeType.SharePoint;

            // Index of the element being handled. It equals lookupStringLastElementIndex on the
            // last pass, where every answer is produced.
            var childrenIndex = 0;

            string searchProperty;

            XmlDocument xmlNodeList;
            // SharePoint objects reached so far along the path, which later elements build on. A
            // path must open the site, then the web, then the list before using elements that need
            // them, such as ListCollection or ListColumnCollection.
            SPSite nodeSPSite = null;
            SPWeb nodeSPWeb = null, nodeSPRootWeb;
            SPList nodeSPList = null;
            // Set by CurrentItem, or by a ListItem filter on the Value route. A field element
            // after either one reads from this item, and it stays null when the filter matches
            // nothing.
            SPListItem itemCurrent = null;
            SPField listColumn;
            SPContentType listContentType;
            string internalFilter, internalQuery;
            SPQuery qSPQ;
            SPListItemCollection coll;

            string internalFilterLookup, internalQueryLookup;
            SPQuery qSPQLookup;
            SPListItemCollection collLookup;

            WBS.PudelkoClient wsClient;
            string wsFunctions;

            // Przeszukuje po kolei wszystkie elementy szukanego XPath
            try
            {
            // Each pass handles one element: it either returns an answer, or records the new node
            // kind and objects and moves to the next element.
            while (lookupStringLastElementIndex >= childrenIndex)
            {
                // Tutaj w CurrentNodeName jest tylko nazwa wyszukiwanego elementu z path'a np 
                // zmiana z BoxFunctions["FN=RW_ZWROC_DANE&ID	"] na BoxFunctions
                // dlatego pod linia jest parametr.
                var currentSearchableNodeNameStr = lookupStringElements[childrenIndex];
                // Only the part before '[' is matched against keywords, so ListItem[...] and
                // BoxFunctions[...] still parse as their keyword. The full element, brackets
                // included, is read again further down where the argument matters.
                if (currentSearchableNodeNameStr.IndexOf("[") > -1)
                {
                    currentSearchableNodeNameStr = currentSearchableNodeNameStr.Substring(0, currentSearchableNodeNameStr.IndexOf("["));
                }

                var listName = lookupStringElements[childrenIndex];
                try
                {
                    listName = listName.Substring(0, listName.IndexOf("["));
                }
                catch
                {
                }

                WBLookupTreeNodeName currentSearchableNodeName = WBLookupTreeNodeName.Uknown;
                try
                {
                    // Parsing ignores case, so any element whose text matches a member name (for
                    // example listcollection) is taken as that keyword, even where a field or
                    // property name was meant. Text that does not parse becomes Uknown and is read
                    // relative to searchedNodeType.
                    currentSearchableNodeName = (WBLookupTreeNodeName)Enum.Parse(typeof(WBLookupTreeNodeName), currentSearchableNodeNameStr, true);
                }
                catch
                {
                    currentSearchableNodeName = WBLookupTreeNodeName.Uknown;
                }

                // w parem wyżej wyszukiwany element zostaje w odpowiedni sposób wyznaczony do dalszych 
                // poszukiwań
                switch (currentSearchableNodeName)
                {
                    case WBLookupTreeNodeName.CurrentItem: // Odwołanie do bieżącego elementu listy
                        {
                            searchedNodeType = WBLookupTreeNodeType.CurrentItem;

                            // Site, web and list come from the IDs passed in, not from the path,
                            // so a path can start with CurrentItem.
                            nodeSPSite = new SPSite(siteID);
                            nodeSPWeb = nodeSPSite.AllWebs[webID];
                            nodeSPList = nodeSPWeb.Lists[listID];

                            // At the last element, ChildrenXml lists the fields that are visible,
                            // not the attachments field and not rejected by CanShowQueryField,
                            // then leaves the loop through break. The Value route answers with the
                            // itemID it was given, so CurrentItem with itemID 12 returns 12.
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    foreach (SPField currentItemField in nodeSPList.Fields)
                                    {
                                        if (!currentItemField.Hidden && currentItemField.Type != SPFieldType.Attachments && CanShowQueryField(currentItemField.InternalName))
                                        {
                                            responseOpenCurrent += CreateTreeNodeInnerXml(currentItemField.InternalName, WBLookupTreeNodeType.ListItemField, CreateTreeNodeVariableTypeFromType(currentItemField.Type), WBLookupTreeNodeSearchType.Child, currentItemField.Title);
                                        }
                                    }

                                    break;
                                }

                                return itemID;
                            }

                            // Listing the fields below an item needs no item, so the item is
                            // loaded only for value lookups, where the next element names the
                            // field to read.
                            if (questionType == WBLookupQuestionType.ChildrenXml)
                            {
                                break;
                            }

                            itemCurrent = nodeSPList.GetItemById(itemID);
                            break;
                        }

                    case WBLookupTreeNodeName.SharePoint: // Rozwiązuje SharePoint
                        {
                            searchedNodeType = WBLookupTreeNodeType.SharePoint;
                            // Posiada dzieci, zwraca ich XML
                            if (lookupStringLastElementIndex != childrenIndex)
                            {
                                break;
                            }

                            if (questionType == WBLookupQuestionType.ChildrenXml)
                            {
                                responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.SiteCollection, WBLookupTreeNodeType.SiteCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                break;
                            }

                            return SysabexWorkBoxCommonResources.SharePoint;
                        }

                    case WBLookupTreeNodeName.BoxFunctions:
                        {
                            // At the end of a path, ChildrenXml asks the web service for its
                            // function list. Any failure while creating the client or calling it
                            // is swallowed, which leaves wsFunctions empty.
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                // Jeżeli dzieci to zwraca ich listę
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    wsClient = null;
                                    wsFunctions = string.Empty;

                                    try
                                    {
                                        wsClient = new WBS.PudelkoClient();
                                        wsFunctions = wsClient.GetFunctionList();

                                        wsClient.Close();
                                    }
                                    catch
                                    {
                                        // Close is attempted again in the catch so the client is
                                        // shut down after a failed call. If construction itself
                                        // failed, wsClient is null and that exception is swallowed
                                        // too.
                                        try
                                        {
                                            wsClient.Close();
                                        }
                                        catch
                                        {
                                        }
                                    }


                                    try
                                    {
                                        // Loading into XmlDocument checks that the reply is
                                        // well-formed XML. An empty reply from a failed call, or
                                        // malformed text, throws XmlException and becomes an empty
                                        // Functions element. Unlike other children answers, this
                                        // reply is returned as it is, not wrapped in
                                        // TreeNodeCollection.
                                        xmlNodeList = new XmlDocument();
                                        xmlNodeList.LoadXml(wsFunctions);
                                        wsFunctions = xmlNodeList.OuterXml;
                                        
                                        responseOpenCurrent = wsFunctions;

                                    }
                                    catch
                                    {
                                        responseOpenCurrent = "<Functions></Functions>";
                                    }

                                    return responseOpenCurrent;
                                }

                                // On the Value route, a path ending at BoxFunctions resolves to
                                // its resource label.
                                return SysabexWorkBoxCommonResources.BoxFunctions;
                            }

                            // Not the last element: the next element is a function name with
                            // bracketed arguments, handled by the BoxFunctions branch of the
                            // Uknown case.
                            searchedNodeType = WBLookupTreeNodeType.BoxFunctions;
                            break;
                        }

                    case WBLookupTreeNodeName.SiteCollection: // Odwołanie do kolekcji witryn     
                        { 
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    // Lists every site collection in the current web application,
                                    // using its ID as the name and its URL as the title. Each
                                    // SPSite the enumeration yields is disposed right after it is
                                    // read.
                                    foreach (SPSite siteCollection in SPContext.Current.Site.WebApplication.Sites)
                                    {
                                        responseOpenCurrent += CreateTreeNodeInnerXml(siteCollection.ID.ToString(), WBLookupTreeNodeType.Site, WBVariableType.Guid, WBLookupTreeNodeSearchType.None, siteCollection.Url);
                                        siteCollection.Dispose();
                                    }
                                }
                                else
                                {
                                    // On the Value route, a path ending at a collection keyword
                                    // returns that keyword's resource label. WebCollection,
                                    // WebParameterCollection, ListCollection,
                                    // ListParameterCollection, ListColumnCollection and
                                    // ListContentTypeCollection behave the same way below.
                                    return SysabexWorkBoxCommonResources.SiteCollection;
                                }
                            }
                            
                            searchedNodeType = WBLookupTreeNodeType.SiteCollection;;
                            break;
                        }

                    case WBLookupTreeNodeName.WebCollection: // Odwołanie do kolekcji witryn
                        {
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    // searchedNodeType is Web only when the previous element was a
                                    // web GUID. So SharePoint/SiteCollection/{site}/WebCollection
                                    // lists just the site's root web, while
                                    // .../WebCollection/{web}/WebCollection lists the subwebs of
                                    // {web}.
                                    if (searchedNodeType == WBLookupTreeNodeType.Web)
                                    {
                                        // Jeżeli "podwitryna" to jej podwitryny
                                        foreach (SPWeb childWeb in nodeSPWeb.Webs)
                                        {
                                            // Checked by login name for the user captured before
                                            // elevation, so the listing reflects that user's
                                            // ManageWeb right and not the elevated account's.
                                            if (childWeb.DoesUserHavePermissions(userWithPermissions.LoginName, SPBasePermissions.ManageWeb))
                                            {
                                                responseOpenCurrent += CreateTreeNodeInnerXml(childWeb.ID.ToString(), WBLookupTreeNodeType.Web, WBVariableType.Guid, WBLookupTreeNodeSearchType.None, childWeb.Title);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Podwitryna nie jest, to najwyższa w kolekcji
                                        nodeSPRootWeb = nodeSPSite.RootWeb;
                                        // The root web comes from the site opened by the preceding
                                        // site GUID, and no permission filter is applied to it.
                                        responseOpenCurrent += CreateTreeNodeInnerXml(nodeSPRootWeb.ID.ToString(), WBLookupTreeNodeType.Web, WBVariableType.Guid, WBLookupTreeNodeSearchType.None, nodeSPRootWeb.Title);
                                    }
                                }
                                else
                                {
                                    return SysabexWorkBoxCommonResources.WebCollection;
                                }
                            }

                            searchedNodeType = WBLookupTreeNodeType.WebCollection;
                            break;
                        }

                    case WBLookupTreeNodeName.WebParameterCollection: // Odwołanie do parametrów witryny
                        {
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    // Offers a fixed set of four names. Each matches an SPWeb
                                    // property, which the WebParameterCollection branch of the
                                    // Uknown case reads by reflection.
                                    responseOpenCurrent += CreateTreeNodeInnerXml("ID", WBLookupTreeNodeType.WebParameter, WBVariableType.Guid, WBLookupTreeNodeSearchType.None, "ID");
                                    responseOpenCurrent += CreateTreeNodeInnerXml("Title", WBLookupTreeNodeType.WebParameter, WBVariableType.String, WBLookupTreeNodeSearchType.None, SysabexWorkBoxCommonResources.WebParameterTitle);
                                    responseOpenCurrent += CreateTreeNodeInnerXml("Description", WBLookupTreeNodeType.WebParameter, WBVariableType.String, WBLookupTreeNodeSearchType.None, SysabexWorkBoxCommonResources.WebParameterDescription);
                                    responseOpenCurrent += CreateTreeNodeInnerXml("Url", WBLookupTreeNodeType.WebParameter, WBVariableType.String, WBLookupTreeNodeSearchType.None, SysabexWorkBoxCommonResources.WebParameterUrl);
                                }
                                else
                                {
                                    return SysabexWorkBoxCommonResources.WebParameterCollection;
                                }
                            }
                            
                            searchedNodeType = WBLookupTreeNodeType.WebParameterCollection;
                            break;
                        }

                    case WBLookupTreeNodeName.ListCollection: // Odwołanie do kolekcji list
                        {
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    foreach (SPList list in nodeSPWeb.Lists)
                                    {
                                        // Only lists on which the captured user has ManageLists
                                        // appear.
                                        if (list.DoesUserHavePermissions(userWithPermissions, SPBasePermissions.ManageLists))
                                        {
                                            responseOpenCurrent += CreateTreeNodeInnerXml(list.ID.ToString(), WBLookupTreeNodeType.List, WBVariableType.Guid, WBLookupTreeNodeSearchType.None, list.Title);
                                        }
                                    }
                                }
                                else
                                {
                                    return SysabexWorkBoxCommonResources.ListCollection;
                                }
                            }

                            searchedNodeType = WBLookupTreeNodeType.ListCollection;
                            break;
                        }

                    case  WBLookupTreeNodeName.ListParameterCollection: // Odwołanie do parametrów listy
                        {
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    // Four fixed names, each matching an SPList property, read by
                                    // reflection when a value is asked for.
                                    responseOpenCurrent += CreateTreeNodeInnerXml("ID", WBLookupTreeNodeType.ListParameter, WBVariableType.Guid, WBLookupTreeNodeSearchType.None, "ID");
                                    responseOpenCurrent += CreateTreeNodeInnerXml("Title", WBLookupTreeNodeType.ListParameter, WBVariableType.String, WBLookupTreeNodeSearchType.None, SysabexWorkBoxCommonResources.ListParameterTitle);
                                    responseOpenCurrent += CreateTreeNodeInnerXml("Description", WBLookupTreeNodeType.ListParameter, WBVariableType.String, WBLookupTreeNodeSearchType.None, SysabexWorkBoxCommonResources.ListParameterDescription);
                                    responseOpenCurrent += CreateTreeNodeInnerXml("DefaultViewUrl", WBLookupTreeNodeType.ListParameter, WBVariableType.String, WBLookupTreeNodeSearchType.None, SysabexWorkBoxCommonResources.ListParameterDefaultViewUrl);
                                }
                                else
                                {
                                    return SysabexWorkBoxCommonResources.ListParameterCollection;
                                }
                            }

                            searchedNodeType = WBLookupTreeNodeType.ListParameterCollection;
                            break;
                        }

                    case WBLookupTreeNodeName.ListColumnCollection: // Odwołanie do kolekcji kolumn listy
                        {
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    foreach (SPField listField in nodeSPList.Fields)
                                    {
                                        // ID is always offered. Other fields must be visible,
                                        // writable and not the attachments field, so this column
                                        // list is narrower than the ListItem field list, which
                                        // also allows read-only fields.
                                        if (listField.InternalName.Equals("ID") || 
                                            (!listField.Hidden && !listField.ReadOnlyField && listField.Type != SPFieldType.Attachments))
                                        {
                                            responseOpenCurrent += CreateTreeNodeInnerXml(listField.InternalName, WBLookupTreeNodeType.ListColumn, CreateTreeNodeVariableTypeFromType(listField.Type), WBLookupTreeNodeSearchType.None, listField.Title);
                                        }
                                    }
                                }
                                else
                                {
                                    return SysabexWorkBoxCommonResources.ListColumnCollection;
                                }
                            }

                            searchedNodeType = WBLookupTreeNodeType.ListColumnCollection;
                            break;
                        }

                    case WBLookupTreeNodeName.ListContentTypeCollection: // Odwołanie do kolekcji typów zawartości w liscie
                        {
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    foreach (SPContentType listContentType2 in nodeSPList.ContentTypes)
                                    {
                                        // Each content type is named by its ID string, which the
                                        // ListContentTypeCollection branch later turns back into
                                        // an SPContentTypeId.
                                        responseOpenCurrent += CreateTreeNodeInnerXml(listContentType2.Id.ToString(), WBLookupTreeNodeType.ListContentType, WBVariableType.String, WBLookupTreeNodeSearchType.None, listContentType2.Name);
                                    }
                                }
                                else
                                {
                                    return SysabexWorkBoxCommonResources.ListContentTypeCollection;
                                }
                            }

                            searchedNodeType = WBLookupTreeNodeType.ListContentTypeCollection;
                            break;
                        }

                    case WBLookupTreeNodeName.ListItem: // Odwołanie do danych w bibliotece
                        {
                            // The filter travels in the brackets of the ListItem element itself.
                            // At the last element the Value route returns the matched item's ID;
                            // in the middle of a path the filter selects the item whose fields the
                            // next element reads.
                            if (lookupStringLastElementIndex == childrenIndex)
                            {
                                if (questionType == WBLookupQuestionType.ChildrenXml)
                                {
                                    foreach (SPField listItemField in nodeSPList.Fields)
                                    {
                                        if (!listItemField.Hidden && listItemField.Type != SPFieldType.Attachments && CanShowQueryField(listItemField.InternalName))
                                        {
                                            // These field nodes carry SearchType Child, while the
                                            // ListItem node offered under a list carries Parent.
                                            responseOpenCurrent += CreateTreeNodeInnerXml(listItemField.InternalName, WBLookupTreeNodeType.ListItemField, CreateTreeNodeVariableTypeFromType(listItemField.Type), WBLookupTreeNodeSearchType.Child, listItemField.Title);
                                        }
                                    }
                                }
                                else
                                {
                                    // Worked example: ListItem['Title=&apostroff;A&apostroff;']
                                    // gives the filter text Title='A'. That text goes through
                                    // WBXPathParser, and the result becomes the query of an
                                    // SPQuery run against the current list.
                                    internalFilter = CreateTreeNodeSPQuerySQLFromWBLookupString(lookupStringElements[childrenIndex]);

                                    internalQuery = WBXPathParser.DecodingFunction.ParserXPathToSPQery(string.Empty, internalFilter, false);

                                    qSPQ = new SPQuery();
                                    qSPQ.Query = internalQuery;

                                    coll = nodeSPList.GetItems(qSPQ);

                                    // Only the first item in the returned collection is used. With
                                    // no match the answer is -1, not null; if the collection holds
                                    // items 7 and 9 in that order, the answer is 7.
                                    if (coll != null && coll.Count > 0)
                                    {
                                        itemCurrent = coll[0];
                                    }

                                    if (itemCurrent != null)
                                    {
                                        return itemCurrent.ID;
                                    }

                                    return -1;                                        
                                }
                            }
                            else
                            {
                                // On the ChildrenXml route no query runs in the middle of a path,
                                // because listing an item's fields needs no item.
                                if (questionType != WBLookupQuestionType.ChildrenXml)
                                {
                                    internalFilterLookup = CreateTreeNodeSPQuerySQLFromWBLookupString(lookupStringElements[childrenIndex]);

                                    internalQueryLookup = WBXPathParser.DecodingFunction.ParserXPathToSPQery(string.Empty, internalFilterLookup, false);

                                    qSPQLookup = new SPQuery();
                                    qSPQLookup.Query = internalQueryLookup;

                                    collLookup = nodeSPList.GetItems(qSPQLookup);

                                    if (collLookup != null && collLookup.Count > 0)
                                    {
                                        itemCurrent = collLookup[0];
                                    }
                                }
                            }

                            // Znajduje się w szukanych elementach, ale jeszcze nie ma w nim mowy o Node'ach
                            searchedNodeType = WBLookupTreeNodeType.ListItem;

                            break;
                        }

                    case WBLookupTreeNodeName.Uknown:
                        {
                            // A non-keyword element gets its meaning from the node kind the
                            // previous element reached.
                            switch (searchedNodeType)
                            {
                                case WBLookupTreeNodeType.CurrentItem:
                                    {
                                        // Under CurrentItem the element names a field. Only the
                                        // Value route at the last element reads that field, by
                                        // internal name, from the item loaded earlier.
                                        searchedNodeType = WBLookupTreeNodeType.ListItemField;
                                        var listItemField = lookupStringElements[childrenIndex];

                                        if (lookupStringLastElementIndex == childrenIndex && questionType != WBLookupQuestionType.ChildrenXml)
                                        {
                                            if (itemCurrent != null)
                                            {
                                                // GetFieldByInternalName throws when no field has
                                                // that internal name, so a misspelt field raises an
                                                // exception rather than returning null. Null comes
                                                // back only when no item was loaded.
                                                return itemCurrent[itemCurrent.Fields.GetFieldByInternalName(lookupStringElements[childrenIndex]).InternalName];
                                            }

                                            return null;
                                        }

                                        break;
                                    }


                                case WBLookupTreeNodeType.SiteCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.Site;
                                        var siteCollectionID = lookupStringElements[childrenIndex];

                                        // The element must be a GUID; new Guid throws
                                        // FormatException otherwise.
                                        Guid siteCollectionGuid = new Guid(lookupStringElements[childrenIndex]);
                                        // The temporary SPSite is opened only to reach its web
                                        // application. The matching site from that application's
                                        // collection is kept as nodeSPSite, which later elements
                                        // use and the finally block disposes. Every other site,
                                        // and the temporary one, is disposed here.
                                        SPSite itemSite = new SPSite(siteCollectionGuid);
                                        SPSiteCollection webAppSites = itemSite.WebApplication.Sites;
                                        foreach (SPSite webAppSite in webAppSites)
                                        {
                                            if (webAppSite.ID.Equals(siteCollectionGuid))
                                            {
                                                nodeSPSite = webAppSite;
                                            }
                                            else
                                            {
                                                webAppSite.Dispose();
                                            }
                                        }
                                        itemSite.Dispose();

                                        if (lookupStringLastElementIndex != childrenIndex) break;

                                        if (questionType == WBLookupQuestionType.ChildrenXml)
                                        {
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.WebCollection, WBLookupTreeNodeType.WebCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                        }
                                        else
                                        {
                                            // On the Value route, a site GUID at the end of a path
                                            // resolves to that site's URL.
                                            return nodeSPSite.Url;
                                        }

                                        break;
                                    }

                                case WBLookupTreeNodeType.WebCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.Web;
                                        var webNodeID = lookupStringElements[childrenIndex];

                                        // AllWebs is indexed by GUID and covers any web in the
                                        // site, not only direct children of the web reached
                                        // before.
                                        nodeSPWeb = nodeSPSite.AllWebs[new Guid(lookupStringElements[childrenIndex])];

                                        if (lookupStringLastElementIndex != childrenIndex) break;

                                        // Under a web, ChildrenXml offers its parameters, its
                                        // subwebs (WebCollection again) and its lists; the Value
                                        // route returns the web's URL.
                                        if (questionType == WBLookupQuestionType.ChildrenXml)
                                        {
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.WebParameterCollection, WBLookupTreeNodeType.WebParameterCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.WebCollection, WBLookupTreeNodeType.WebCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.ListCollection, WBLookupTreeNodeType.ListCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                        }
                                        else
                                        {
                                            return nodeSPWeb.Url;
                                        }

                                        break;
                                    }

                                case WBLookupTreeNodeType.WebParameterCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.WebParameter;
                                        var webParametr = lookupStringElements[childrenIndex];

                                        if (lookupStringLastElementIndex == childrenIndex && questionType != WBLookupQuestionType.ChildrenXml)
                                        {
                                            searchProperty = lookupStringElements[childrenIndex];
                                            Type type = typeof(SPWeb);
                                            // The element is used as a case-sensitive public
                                            // property name of SPWeb, so Title returns the title
                                            // and any other public SPWeb property works too.
                                            // GetProperty returns null for an unknown name, and
                                            // the GetValue call on that null then throws.
                                            return type.GetProperty(searchProperty).GetValue(nodeSPWeb, null);
                                        }
                                        break;
                                    }

                                case WBLookupTreeNodeType.ListCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.List;
                                        var listParentID = lookupStringElements[childrenIndex];

                                        // Lists is indexed by the list GUID, and the list becomes
                                        // nodeSPList for every later list element.
                                        nodeSPList = nodeSPWeb.Lists[new Guid(lookupStringElements[childrenIndex])];

                                        if (lookupStringLastElementIndex != childrenIndex) break;

                                        if (questionType == WBLookupQuestionType.ChildrenXml)
                                        {
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.ListParameterCollection, WBLookupTreeNodeType.ListParameterCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.ListColumnCollection, WBLookupTreeNodeType.ListColumnCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.ListContentTypeCollection, WBLookupTreeNodeType.ListContentTypeCollection, WBVariableType.String, WBLookupTreeNodeSearchType.None);
                                            // ListItem is the only child offered with SearchType
                                            // Parent.
                                            responseOpenCurrent += CreateTreeNodeInnerXml(WBLookupTreeNodeName.ListItem, WBLookupTreeNodeType.ListItem, WBVariableType.String, WBLookupTreeNodeSearchType.Parent);
                                        }
                                        else
                                        {
                                            // On the Value route the list resolves to its default
                                            // view as an absolute URL, which MakeFullUrl builds
                                            // from the site-relative DefaultViewUrl.
                                            return nodeSPList.ParentWeb.Site.MakeFullUrl(nodeSPList.DefaultViewUrl);
                                        }

                                        break;
                                    }

                                case WBLookupTreeNodeType.ListParameterCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.ListParameter;
                                        var listParameter = lookupStringElements[childrenIndex];

                                        if (lookupStringLastElementIndex == childrenIndex && questionType != WBLookupQuestionType.ChildrenXml)
                                        {
                                            searchProperty = lookupStringElements[childrenIndex];
                                            Type type = typeof(SPList);
                                            // Same reflection rule as for webs, applied to SPList
                                            // properties such as DefaultViewUrl.
                                            return type.GetProperty(searchProperty).GetValue(nodeSPList, null);
                                        }

                                        break;
                                    }

                                case WBLookupTreeNodeType.ListColumnCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.ListColumn;
                                        var columnName = lookupStringElements[childrenIndex];

                                        if (lookupStringLastElementIndex == childrenIndex && questionType != WBLookupQuestionType.ChildrenXml)
                                        {
                                            searchProperty = lookupStringElements[childrenIndex];

                                            // The column is looked up by internal name and that
                                            // name is returned. The answer repeats the element
                                            // when the field exists, and an exception replaces it
                                            // when it does not.
                                            listColumn = nodeSPList.Fields.GetFieldByInternalName(lookupStringElements[childrenIndex]);

                                            return listColumn.InternalName;
                                        }

                                        break;
                                    }

                                case WBLookupTreeNodeType.ListContentTypeCollection:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.ListContentType;
                                        var listContentTypeID = lookupStringElements[childrenIndex];

                                        if (lookupStringLastElementIndex == childrenIndex && questionType != WBLookupQuestionType.ChildrenXml)
                                        {
                                            searchProperty = lookupStringElements[childrenIndex];

                                            // The element is parsed as a content type ID string,
                                            // and the value returned is an SPContentTypeId, not a
                                            // string.
                                            listContentType = nodeSPList.ContentTypes[new SPContentTypeId(lookupStringElements[childrenIndex])];

                                            return listContentType.Id;
                                        }

                                        break;
                                    }
                                case WBLookupTreeNodeType.ListItem:
                                    {
                                        searchedNodeType = WBLookupTreeNodeType.ListItemField;

                                        var listItemField = lookupStringElements[childrenIndex];

                                        // Reads the named field from the item that a ListItem
                                        // filter matched earlier in the path. If the filter
                                        // matched nothing, itemCurrent is null and the answer is
                                        // null.
                                        if (lookupStringLastElementIndex == childrenIndex && questionType != WBLookupQuestionType.ChildrenXml)
                                        {
                                            if (itemCurrent != null)
                                            {
                                                return itemCurrent[itemCurrent.Fields.GetFieldByInternalName(lookupStringElements[childrenIndex]).InternalName];
                                            }

                                            return null;
                                        }

                                        break;
                                    }

                                case WBLookupTreeNodeType.BoxFunctions:
                                    {
                                        // The element is a function call such as
                                        // F["@A='1',@B='2'"]. At the last element, ChildrenXml
                                        // answers with an empty function list, since a function
                                        // has no children.
                                        if(lookupStringLastElementIndex == childrenIndex)
                                        {
                                            // Jeżeli dzieci to zwraca ich listę
                                            if (questionType == WBLookupQuestionType.ChildrenXml)
                                            {
                                                responseOpenCurrent = "<Functions></Functions>";

                                                return responseOpenCurrent;
                                            }

                                            
                                            string functionSearchedName = lookupStringElements[childrenIndex];
                                            
                                            // The text before '[' is the function name sent to the
                                            // service. The element must contain '[', or this
                                            // Substring throws.
                                            string functionSearchedNameAfterParser = lookupStringElements[childrenIndex].Substring(0, lookupStringElements[childrenIndex].IndexOf("["));


                                            Dictionary<object, object> ParamsToAsk = new Dictionary<object,object>();
                                            NameValuePair nameValuePair = null;

                                            // Elements of three characters or fewer skip argument
                                            // parsing, so the function is called with an empty
                                            // parameter dictionary.
                                            if(functionSearchedName.Length > 3)
                                            {
                                                // Skips '[' and the character after it, then cuts at
                                                // the last ']', which keeps the character just
                                                // before ']'. For F["@A='1',@B='2'"] this leaves
                                                // @A='1',@B='2' followed by the closing double
                                                // quote, which matches no case below and is ignored.
                                                functionSearchedName = 
                                                    functionSearchedName.Substring(functionSearchedName.IndexOf("[") + 2);

                                                functionSearchedName =
                                                    functionSearchedName.Substring(0, functionSearchedName.LastIndexOf("]"));

                                                // Decoding runs before parsing, so &apostroff;
                                                // becomes a real apostrophe and will close a value.
                                                // To keep an apostrophe inside a value, it needs a
                                                // backslash in front of it.
                                                functionSearchedName = DecodingSimpleSpecialCharacters(functionSearchedName);

                                                string fName = string.Empty;
                                                string fVal = string.Empty;

                                                bool fNameFind = false;
                                                bool fValueFind = false;                                                

                                                // A small state machine: '@' starts a name and '='
                                                // ends it. An apostrophe opens and closes a value,
                                                // and inside a value a backslash takes the next
                                                // character literally. Commas, and any other
                                                // characters between pairs, are skipped. For
                                                // @A='1',@B='2' it adds A→1 and B→2 to ParamsToAsk.
                                                for (int i = 0; i < functionSearchedName.Length; i++)
                                                {
                                                    #region Function Name
                                                    if (fNameFind)
                                                    {
                                                        if(functionSearchedName[i] == '=')
                                                        {
                                                            // Początek wartości
                                                            fNameFind = false;

                                                            // The name is everything between '@' and '=', spaces
                                                            // included.
                                                            nameValuePair.Name = fName;
                                                            fName = string.Empty;
                                                        }
                                                        else
                                                        {
                                                            // Budowanie nazwy zmiennej
                                                            fName += functionSearchedName[i].ToString();
                                                        }

                                                        continue;
                                                    }
                                                    #endregion

                                                    #region Function Value
                                                    if (fValueFind)
                                                    {
                                                        if(functionSearchedName[i] == '\'')              
                                                        {
                                                            // The closing apostrophe stores the pair. A name
                                                            // that appears twice makes Dictionary.Add throw
                                                            // ArgumentException.
                                                            fValueFind = false;

                                                            nameValuePair.Value = fVal;
                                                            fVal = string.Empty;;

                                                            if(nameValuePair != null)
                                                            {
                                                                ParamsToAsk.Add(nameValuePair.Name, nameValuePair.Value);
                                                            }

                                                            continue;
                                                        }

                                                        if(functionSearchedName[i] == '\\')
                                                        {
                                                            // A backslash that is the last character has no next
                                                            // character, so the backslash itself is appended.
                                                            if (i + 1 < functionSearchedName.Length)
                                                            {
                                                                i++;
                                                            }
                                                            fVal += functionSearchedName[i];

                                                            continue;
                                                        }

                                                        fVal += functionSearchedName[i];
                                                        
                                                        continue;
                                                    }
                                                    #endregion 

                                                    switch(functionSearchedName[i])
                                                    {
                                                        case ',':
                                                            continue;

                                                        case '\'':
                                                            fValueFind = true;

                                                            continue;
                                                        
                                                        case '@':
                                                            fNameFind = true;

                                                            nameValuePair = new NameValuePair();

                                                            continue;
                                                    }
                                                }
                                            }

                                            // Values are HTML-decoded, so &amp; becomes &. Keys
                                            // are copied with ToList first, because assigning
                                            // through the indexer while enumerating the live Keys
                                            // collection invalidates the enumerator.
                                            foreach(object paramKey in ParamsToAsk.Keys.ToList())
                                            {
                                                ParamsToAsk[paramKey] = DecodingHTML(ParamsToAsk[paramKey].ToString());
                                            }

                                            // As with the function list, a failed call or Close is
                                            // swallowed. The answer is null both when the service
                                            // returns null and when it cannot be reached.
                                            wsClient = null;
                                            Object wsAns = null;

                                            try
                                            {
                                                wsClient = new WBS.PudelkoClient();
                                                wsAns = wsClient.Ask(functionSearchedNameAfterParser, ParamsToAsk);

                                                wsClient.Close();
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    wsClient.Close();
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            return wsAns;
                                        }

                                        break;
                                    }

                                // After a site, web, web parameter, list, list parameter, content
                                // type, column or field, an unrecognised element here is skipped
                                // and searchedNodeType keeps its value.
                                case WBLookupTreeNodeType.Site:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.Web:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.WebParameter:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.List:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.ListParameter:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.ListContentType:
                                    {
                                        break;
                                    }
                                case WBLookupTreeNodeType.ListColumn:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.ListItemCollection:
                                    {
                                        break;
                                    }

                                case WBLookupTreeNodeType.ListItemField:
                                    {
                                        break;
                                    }

                                default:
                                    {
                                        break;
                                    }
                            }
                            break;
                        }

                    // Keyword members with no case above have no effect on the walk.
                    default:
                        {
                            break;
                        }
                }

                childrenIndex++;
            }
            }
            finally
            {
                // Disposes the last web and site assigned along the path. This runs whether an
                // answer was returned from inside the loop or an exception escaped.
                if (nodeSPWeb != null) nodeSPWeb.Dispose();
                if (nodeSPSite != null) nodeSPSite.Dispose();
            }

            // Reached when the last element produced a ChildrenXml listing, or when the Value
            // route ended on an element that returns nothing, such as an extra name after a site.
            // With no listing, the result is an empty TreeNodeCollection.
            return CreateTreeNodeCollection(responseOpenCurrent);
        }

        #endregion

        #region private static string CreateTreeNodeCollection(string innerXml)

        /// <summary>
        /// Wraps TreeNode elements in the TreeNodeCollection root, so an empty input gives
        /// &lt;TreeNodeCollection&gt;&lt;/TreeNodeCollection&gt;. innerXml is inserted unescaped
        /// and must already be well-formed.
        /// </summary>
        private static string CreateTreeNodeCollection(string innerXml)
        {
            string responseTreeNode = string.Empty;
            responseTreeNode += string.Format("<{0}>{1}</{0}>", "TreeNodeCollection", innerXml);

            return responseTreeNode;
        }

        #endregion

        #region private static List<string> ConvertLookupStringIntoSemicolonSeparateElementsList(string lookupString)

        /// <summary>
        /// Splits on '/' and drops empty pieces, so leading, trailing or doubled slashes are
        /// ignored: /SharePoint//SiteCollection/ gives SharePoint and SiteCollection. A slash
        /// inside a bracketed filter would split it too, so filters write it as &amp;slasz;, which
        /// DecodingSimpleSpecialCharacters turns back into '/' after splitting. A null path throws.
        /// </summary>
        private static List<string> ConvertLookupStringIntoSemicolonSeparateElementsList(string lookupString)
        {
            var lookupStringElementsList = new List<string>();

            var lookupStringElementsListTemp = lookupString.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            foreach (var lookupElement in lookupStringElementsListTemp)
            {
                lookupStringElementsList.Add(lookupElement);
            }

            return lookupStringElementsList;
        }

        #endregion

        #region private static string CreateTreeNodeInnerXml(string nodeName, WBLookupTreeNodeType nodeType, WBVariableType nodeValueType, WBLookupTreeNodeSearchType nodeSearchType, string nodeTitle)

        /// <summary>
        /// Builds one self-closing TreeNode element. Name and Title pass through
        /// SecurityElement.Escape, so characters such as &amp; or quotes in titles and URLs keep
        /// the attribute valid. Type, ValueType and SearchType are enum names and are not escaped.
        /// A null title comes out as an empty attribute.
        /// </summary>
        private static string CreateTreeNodeInnerXml(string nodeName, WBLookupTreeNodeType nodeType, WBVariableType nodeValueType, WBLookupTreeNodeSearchType nodeSearchType, string nodeTitle)
        {
            string responseTreeNodeName = string.Empty;
            responseTreeNodeName += "<TreeNode " +
                "Name=\"" + System.Security.SecurityElement.Escape(nodeName) + "\" " +
                "Title=\"" + System.Security.SecurityElement.Escape(nodeTitle) + "\" " +
                "Type=\"" + nodeType.ToString() + "\" " +
                "ValueType=\"" + nodeValueType.ToString() + "\" " +
                "SearchType=\"" + nodeSearchType.ToString() + "\" />";

            return responseTreeNodeName;
        }

        #endregion

        #region private static string CreateTreeNodeInnerXml(WBLookupTreeNodeName nodeName, WBLookupTreeNodeType nodeType, WBVariableType nodeValueType, WBLookupTreeNodeSearchType nodeSearchType)

        private static string CreateTreeNodeInnerXml(WBLookupTreeNodeName nodeName, WBLookupTreeNodeType nodeType, WBVariableType nodeValueType, WBLookupTreeNodeSearchType nodeSearchType)
        {
            // Used for keyword nodes. The name is the enum member's name, and the title is looked
            // up in the resources under the node type's name, such as WebCollection for
            // WBLookupTreeNodeType.WebCollection. A missing resource entry yields an empty Title.
            return CreateTreeNodeInnerXml(nodeName.ToString(), nodeType, nodeValueType, nodeSearchType, SysabexWorkBoxCommonResources.ResourceManager.GetString(nodeType.ToString()));
        }

        #endregion

        #region private static WBVariableType CreateTreeNodeVariableTypeFromType(object node)

        /// <summary>
        /// Classifies a value by lower-cased substrings of its runtime type's full name, checked in
        /// a fixed order where the first match wins. System.String gives String, System.Int64 gives
        /// Int through the int check, System.DateTime gives DateTime, System.Guid gives Guid and
        /// System.Object gives Object; anything unmatched falls back to String. A null node throws.
        /// </summary>
        private static WBVariableType CreateTreeNodeVariableTypeFromType(object node)
        {
            Type type = node.GetType();
            var nameType = type.ToString().ToLower();

            if (nameType.IndexOf("string") > -1) return WBVariableType.String;

            if (nameType.IndexOf("bool") > -1) return WBVariableType.Bool;

            if (nameType.IndexOf("int") > -1 ||
                nameType.IndexOf("long") > -1)
            {
                return WBVariableType.Int;
            }

            if (nameType.IndexOf("double") > -1 ||
                nameType.IndexOf("float") > -1)
            {
                return WBVariableType.Double;
            }

            if (nameType.IndexOf("date") > -1 ||
                nameType.IndexOf("time") > -1)
            {
                return WBVariableType.DateTime;
            }

            if (nameType.IndexOf("guid") > -1) return WBVariableType.Guid;

            if (nameType.IndexOf("object") > -1) return WBVariableType.Object;

            return WBVariableType.String;
        }

        #endregion

        #region private static WBVariableType CreateTreeNodeVariableTypeFromType(SPFieldType nodeFieldType)

        /// <summary>
        /// Maps a SharePoint field type to the variable type shown on a tree node. The six lists
        /// are rebuilt on every call and searched in the order Bool, DateTime, Double, Guid, Int,
        /// String, returning at the first hit. Currency and Number give Double, Integer and
        /// MaxItems give Int, and Counter gives String. Any field type missing from the lists also
        /// ends as String, through responseType.
        /// </summary>
        private static WBVariableType CreateTreeNodeVariableTypeFromType(SPFieldType nodeFieldType)
        {
            List<SPFieldType> dictSPFieldTypeBool = new List<SPFieldType>();
            List<SPFieldType> dictSPFieldTypeDateTime = new List<SPFieldType>();
            List<SPFieldType> dictSPFieldTypeDouble = new List<SPFieldType>();
            List<SPFieldType> dictSPFieldTypeGuid = new List<SPFieldType>();
            List<SPFieldType> dictSPFieldTypeInt = new List<SPFieldType>();
            List<SPFieldType> dictSPFieldTypeString = new List<SPFieldType>();

            dictSPFieldTypeString.Add(SPFieldType.AllDayEvent);
            dictSPFieldTypeString.Add(SPFieldType.Attachments);
            dictSPFieldTypeBool.Add(SPFieldType.Boolean);
            dictSPFieldTypeString.Add(SPFieldType.Calculated);
            dictSPFieldTypeString.Add(SPFieldType.Choice);
            dictSPFieldTypeString.Add(SPFieldType.Computed);
            dictSPFieldTypeString.Add(SPFieldType.ContentTypeId);
            dictSPFieldTypeString.Add(SPFieldType.Counter);
            dictSPFieldTypeString.Add(SPFieldType.CrossProjectLink);
            dictSPFieldTypeDouble.Add(SPFieldType.Currency);
            dictSPFieldTypeDateTime.Add(SPFieldType.DateTime);
            dictSPFieldTypeString.Add(SPFieldType.Error);
            dictSPFieldTypeString.Add(SPFieldType.File);
            dictSPFieldTypeString.Add(SPFieldType.GridChoice);
            dictSPFieldTypeGuid.Add(SPFieldType.Guid);
            dictSPFieldTypeInt.Add(SPFieldType.Integer);
            dictSPFieldTypeString.Add(SPFieldType.Invalid);
            dictSPFieldTypeString.Add(SPFieldType.Lookup);
            dictSPFieldTypeInt.Add(SPFieldType.MaxItems);
            dictSPFieldTypeString.Add(SPFieldType.ModStat);
            dictSPFieldTypeString.Add(SPFieldType.MultiChoice);
            dictSPFieldTypeString.Add(SPFieldType.Note);
            dictSPFieldTypeDouble.Add(SPFieldType.Number);
            dictSPFieldTypeString.Add(SPFieldType.PageSeparator);
            dictSPFieldTypeString.Add(SPFieldType.Recurrence);
            dictSPFieldTypeString.Add(SPFieldType.Text);
            dictSPFieldTypeString.Add(SPFieldType.ThreadIndex);
            dictSPFieldTypeString.Add(SPFieldType.Threading);
            dictSPFieldTypeString.Add(SPFieldType.URL);
            dictSPFieldTypeString.Add(SPFieldType.User);
            dictSPFieldTypeString.Add(SPFieldType.WorkflowEventType);
            dictSPFieldTypeString.Add(SPFieldType.WorkflowStatus);

            var responseType = WBVariableType.String;

            #region Czy typ boolean

            int searchTypeBool = 0;
            searchTypeBool = 0;
            while (searchTypeBool < dictSPFieldTypeBool.Count)
            {
                var currentSPFieldType = dictSPFieldTypeBool[searchTypeBool];

                if (currentSPFieldType == nodeFieldType)
                {
                    return WBVariableType.Bool;
                }

                searchTypeBool++;
            }
            #endregion

            #region Czy typ DateTime

            int searchTypeDateTime = 0;
            searchTypeDateTime = 0;
            while (searchTypeDateTime < dictSPFieldTypeDateTime.Count)
            {
                var currentSPFieldType = dictSPFieldTypeDateTime[searchTypeDateTime];

                if (currentSPFieldType == nodeFieldType)
                {
                    return WBVariableType.DateTime;
                }

                searchTypeDateTime++;
            }
            #endregion

            #region Czy typ Double
            // searchTypeBool is reused as the index for this loop and the ones after it, so it
            // must be reset to zero before each loop.
            searchTypeBool = 0;
            while (searchTypeBool < dictSPFieldTypeDouble.Count)
            {
                var currentSPFieldType = dictSPFieldTypeDouble[searchTypeBool];

                if (currentSPFieldType == nodeFieldType)
                {
                    return WBVariableType.Double;
                }

                searchTypeBool++;
            }
            #endregion

            #region Czy typ Guid
            searchTypeBool = 0;
            while (searchTypeBool < dictSPFieldTypeGuid.Count)
            {
                var currentSPFieldType = dictSPFieldTypeGuid[searchTypeBool];

                if (currentSPFieldType == nodeFieldType)
                {
                    return WBVariableType.Guid;
                }

                searchTypeBool++;
            }
            #endregion

            #region Czy typ Int
            searchTypeBool = 0;
            while (searchTypeBool < dictSPFieldTypeInt.Count)
            {
                var currentSPFieldType = dictSPFieldTypeInt[searchTypeBool];

                if (currentSPFieldType == nodeFieldType)
                {
                    return WBVariableType.Int;
                }

                searchTypeBool++;
            }
            #endregion

            #region Czy typ String
            searchTypeBool = 0;
            while (searchTypeBool < dictSPFieldTypeString.Count)
            {
                var currentSPFieldType = dictSPFieldTypeString[searchTypeBool];

                if (currentSPFieldType == nodeFieldType)
                {
                    return WBVariableType.String;
                }

                searchTypeBool++;
            }
            #endregion

            return responseType;
        }

        #endregion

        #region private static string CreateTreeNodeSPQuerySQLFromWBLookupString(string wbLookupString)

        /// <summary>
        /// Extracts the filter from an element such as
        /// ListItem['Title=&amp;apostroff;A&amp;apostroff;']. The start skips '[' and the quote
        /// after it, and the end stops one character before the last ']' to drop the closing quote.
        /// The escaped characters are then decoded, giving Title='A'. The element must contain ']',
        /// otherwise Substring throws.
        /// </summary>
        private static string CreateTreeNodeSPQuerySQLFromWBLookupString(string wbLookupString)
        {
            var returnXMLCode = wbLookupString.Substring(wbLookupString.IndexOf("[") + 2);
            returnXMLCode = returnXMLCode.Substring(0, returnXMLCode.LastIndexOf("]") - 1);

            returnXMLCode = DecodingSimpleSpecialCharacters(returnXMLCode);
            
            return returnXMLCode;
        }

        #endregion

        #region private static string DecodingSimpleSpecialCharacters(string stringToParse)

        /// <summary>
        /// Reverses the path's own escapes: &amp;apostroff; becomes an apostrophe, &amp;slasz;
        /// becomes '/' and &amp;przecinek; becomes ','. This lets '/' appear inside a bracketed
        /// argument without splitting the path.
        /// </summary>
        private static string DecodingSimpleSpecialCharacters(string stringToParse)
        {
            stringToParse = stringToParse.Replace("&apostroff;", "'");
            stringToParse = stringToParse.Replace("&slasz;", @"/");
            stringToParse = stringToParse.Replace("&przecinek;", ",");
            
            return stringToParse;
        }

        #endregion

        #region private static string DecodingHTML(string stringToParse)

        /// <summary>
        /// Decodes HTML entities with HttpUtility.HtmlDecode, so &amp;lt;b&amp;gt; becomes
        /// &lt;b&gt;. It is applied to each BoxFunctions argument value after the pairs are split
        /// out, which is after the simpler decoding of the whole argument text.
        /// </summary>
        private static string DecodingHTML(string stringToParse)
        {
            stringToParse = System.Web.HttpUtility.HtmlDecode(stringToParse);

            return stringToParse;
        }

        #endregion

        #region private static bool CanShowQueryField(string listItemDataField)

        /// <summary>
        /// Rejects the six internal names in the array from the CurrentItem and ListItem field
        /// listings. The comparison is exact and case-sensitive, so linktitle would still be shown.
        /// </summary>
        private static bool CanShowQueryField(string listItemDataField)
        {
            string[] notIsPropertysList = new string[] {  "Edit", "LinkTitleNoMenu", "LinkTitle", "DocIcon", "LinkFilenameNoMenu", "LinkFilename" };

            foreach (string notIsProperty in notIsPropertysList)
            {
                if (listItemDataField.Equals(notIsProperty)) return false;
            }

            return true;
        }

        #endregion
    }
}
