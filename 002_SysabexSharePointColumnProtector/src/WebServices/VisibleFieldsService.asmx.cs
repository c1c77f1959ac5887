/*
 * SOAP web methods that report which fields of a list are hidden, read-only or otherwise
 * disallowed. Each method builds a ServiceManager on the request's current web with the list ID
 * and, depending on the scope asked for, a content type ID, an item ID and content type ID, or
 * neither. It then returns the root element of the XML document that the manager produces.
 */
using Sysabex.SharePointColumnProtectorPro.Business;
using Microsoft.SharePoint;
using Microsoft.SharePoint.SoapServer.SoapXml;
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Xml;

namespace Sysabex.SharePointColumnProtectorPro.WebServices
{
  [WebService(Namespace = "http://tempuri.org/")]
  [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
  [ToolboxItem(false)]
  public class SCPService : WebService
  {
    [WebMethod]
    public XmlElement GetContentTypeHiddenFields(Guid listID, string contenTypeId)
    {
      // Content-type scope: the manager gets the list and content type ID but no item ID.
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID, contenTypeId);
      return serviceManager.GetHiddenFields().DocumentElement;
    }

    [WebMethod]
    public XmlElement GetContentTypeReadOnlyFields(Guid listID, string contenTypeId)
    {
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID, contenTypeId);
      return serviceManager.GetReadOnlyFields().DocumentElement;
    }

    [WebMethod]
    public SoapXmlElement GetContentTypeAllDisallowedFields(Guid listID, string contenTypeId)
    {
      var ret = new SoapXmlElement();
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID, contenTypeId);
      return ret;
    }

    [WebMethod]
    public XmlElement GetListItemHiddenFields(Guid listID, int itemId, string contenTypeId)
    {
      // Item scope passes the item ID to the four-argument ServiceManager constructor together
      // with the content type ID.
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID, itemId, contenTypeId);
      return serviceManager.GetHiddenFields().DocumentElement;
    }

    [WebMethod]
    public XmlElement GetListItemReadOnlyFields(Guid listID, int itemId, string contenTypeId)
    {
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID, itemId, contenTypeId);
      return serviceManager.GetReadOnlyFields().DocumentElement;
    }

    [WebMethod]
    public XmlElement GetAllPermissionsToListItem(Guid listID, int itemId, string contenTypeId)
    {
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID, itemId, contenTypeId);
      // Whatever the method name suggests, this returns the manager's all-disallowed-fields
      // document for the item.
      return serviceManager.GetAllDisallowedFields().DocumentElement;
    }

    [WebMethod]
    public XmlElement GetPermissionsForViews(Guid listID)
    {
      // View scope takes only the list ID.
      var serviceManager = new ServiceManager(SPContext.Current.Web, listID);
      return serviceManager.GetPermissionsForViews().DocumentElement;
    }

  }

}
