/*
 * Answers client-side permission queries for a SharePoint list with small XML documents naming the
 * columns the current user may not see or may not edit. Each public method first asks the
 * licensing tool, and if the product is not reported as installed it returns a Result whose Status
 * is NotInstalled with empty field lists. In the three form methods, an instance built with an
 * item id checks that item for workbox permissions first, and those take precedence. Otherwise
 * ContentTypeManager computes the denied fields. A failure in that work yields Status Error, but
 * every response keeps the same Result, Status and field-list shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Web.Services;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Reflection;
using System.Reflection.Emit;
using Sysabex.SharePointColumnProtectorPro.Common;
using Sysabex.SharePointColumnProtectorPro.Business;
using ClientLicensing = Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.SharePointColumnProtectorPro.WebServices
{
  [System.Reflection.Obfuscation(ApplyToMembers=false, Exclude=true)]
  public class ServiceManager
  {
    private SPWeb _currentWeb;
    /// <summary>
    /// True when instance is created for the SP Form rendering, false if instance is used in scripts.
    /// </summary>
    private bool _fromForm = false;
    /// <summary>
    /// List looked up by every query; Guid.Empty until a constructor sets it.
    /// </summary>
    private Guid _listID = Guid.Empty;
    /// <summary>
    /// Content type id passed to ContentTypeManager by the form methods; it stays empty when the
    /// two-argument constructor is used.
    /// </summary>
    private string _ctId = string.Empty;
    /// <summary>
    /// Item read by the workbox check; -1 unless the four-argument constructor sets it, and that
    /// constructor also sets _fromForm.
    /// </summary>
    private int _itemID = -1;
    /// <summary>
    /// Shared by all instances; it receives High entries for per-field XML errors and Unexpected
    /// entries for failed synchronization.
    /// </summary>
    private static SCPLogger log = new SCPLogger("ServiceManager");

    /// <summary>
    /// Asks the licensing tool on every read, with no caching. Any exception from the lookup is
    /// swallowed and counts as not installed, so a licensing failure produces a NotInstalled
    /// response rather than Error.
    /// </summary>
    bool IsSCPInstalled
    {
      get
      {
        bool installed = false;
        try
        {
          installed = ClientLicensing.ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
        }
        catch { }
        return installed;
      }
    }

    /// <summary>
    /// Used for script calls: there is no item id, so _fromForm stays false and the workbox check
    /// is skipped.
    /// </summary>
    public ServiceManager(SPWeb web, Guid listID)
    {
      _currentWeb = web;
      _listID = listID;
    }

    /// <summary>
    /// Adds the content type id that the form methods pass to ContentTypeManager; there is still no
    /// item, so only content type permissions apply.
    /// </summary>
    public ServiceManager(SPWeb web, Guid listID, string ctId)
      : this(web, listID)
    {
      _ctId = ctId;
    }

    /// <summary>
    /// Form rendering constructor: it chains through the other two, then records the item and sets
    /// _fromForm, so the form methods try the workbox check on that item first.
    /// </summary>
    public ServiceManager(SPWeb web, Guid listID, int itemID, string ctId)
      : this(web, listID, ctId)
    {
      _itemID = itemID;
      _fromForm = true;
    }

    #region public functions used in Javascript to check permissions

    /// <summary>
    /// Builds Result with Status and HiddenFields, where each FieldRef Name is a column the user
    /// may neither edit nor display. Example: a workbox field with edit denied and display allowed
    /// is left out here but appears in GetReadOnlyFields.
    /// </summary>
    public XmlDocument GetHiddenFields()
    {
      XmlDocument returnXmlDocument = new XmlDocument();
      XmlNode resultNode = returnXmlDocument.CreateElement("Result");
      XmlNode statusNode = returnXmlDocument.CreateElement("Status");
      XmlNode fieldsNode = returnXmlDocument.CreateElement("HiddenFields");
      // Preset so the early return below reports NotInstalled without touching SharePoint.
      statusNode.InnerText = "NotInstalled";
      //
      // check if SCP is installed
      if (!IsSCPInstalled)
      {
        // The early return keeps the shape of a normal response, so the caller can always read
        // Status and the field list.
        resultNode.AppendChild(statusNode);
        resultNode.AppendChild(fieldsNode);
        returnXmlDocument.AppendChild(resultNode);
        return returnXmlDocument;
      }
      //
      // do work - process workbox
      try
      {
        List<string> deniedFields = new List<string>();
        bool isWorkBox = false;
        // Only a form-built instance has an item to inspect; script calls go straight to content
        // type permissions.
        if (_fromForm)
        {
          // _fromForm is true only after the four-argument constructor, so _itemID holds a
          // caller-supplied id here; an exception from this lookup reaches the outer catch and
          // reports Error.
          SPList list = SPContext.Current.Web.Lists[_listID];
          SPListItem item = list.GetItemById(_itemID);
          WBFieldPermissions p = new WBFieldPermissions(item);
          if (p.IsWorkBox)
          {
            foreach (SPField field in list.Fields)
            {
              // Hidden means both checks fail; a field that can be displayed but not edited is
              // read only and is excluded here.
              if (!p.IsListFieldEditAllowed(field.InternalName) &&
                  !p.IsListFieldDisplayAllowed(field.InternalName))
                deniedFields.Add(field.InternalName);
            }
            // Marks the workbox result as final, so content type rules are not consulted for this
            // item.
            isWorkBox = true;
          }
        }
        //
        // do work - other permissions
        if (!isWorkBox)
        {
          // Built from the context web and current user with the stored content type id. Its
          // result replaces deniedFields outright, hence the null check before output.
          ContentTypeManager ctManager = new ContentTypeManager(SPContext.Current.Web, this._listID, SPContext.Current.Web.CurrentUser, _ctId);
          // Display mode asks for the columns the user may not see. This call runs only when the
          // item is not a workbox.
          deniedFields = ctManager.GetDeniedFields(SPContext.Current.Web.CurrentUser, SCPPermissionMode.Display, "", true);
        }
        //
        // write output
        statusNode.InnerText = "Success";
        //
        if (deniedFields != null)
        {
          foreach (string field in deniedFields)
          {
            // Each name becomes a FieldRef element with a Name attribute. A failure on one field
            // is logged and skipped, so the remaining names are still returned.
            try
            {
              XmlNode xmlFieldRef = returnXmlDocument.CreateElement("FieldRef");
              XmlAttribute xmlFieldName = returnXmlDocument.CreateAttribute("Name");
              xmlFieldName.Value = field;
              xmlFieldRef.Attributes.Append(xmlFieldName);
              fieldsNode.AppendChild(xmlFieldRef);
            }
            catch (Exception ex)
            {
              log.High("XmlNode: " + field + " error. " + ex.Message);
              continue;
            }
          }
        }
      }
      catch (Exception)
      {
        // Status becomes Error; the field list is still appended and holds any FieldRef nodes
        // added before the exception.
        statusNode.InnerText = "Error";
      }
      //
      resultNode.AppendChild(statusNode);
      resultNode.AppendChild(fieldsNode);
      returnXmlDocument.AppendChild(resultNode);
      return returnXmlDocument;
    }

    /// <summary>
    /// Same flow as GetHiddenFields, but fills ReadOnlyFields: workbox columns the user may display
    /// but not edit, or otherwise the Edit-mode denied fields from ContentTypeManager.
    /// </summary>
    public XmlDocument GetReadOnlyFields()
    {
      XmlDocument returnXmlDocument = new XmlDocument();
      XmlNode resultNode = returnXmlDocument.CreateElement("Result");
      XmlNode statusNode = returnXmlDocument.CreateElement("Status");
      XmlNode fieldsNode = returnXmlDocument.CreateElement("ReadOnlyFields");
      statusNode.InnerText = "NotInstalled";
      //
      // check if SCP is installed
      if (!IsSCPInstalled)
      {
        resultNode.AppendChild(statusNode);
        resultNode.AppendChild(fieldsNode);
        returnXmlDocument.AppendChild(resultNode);
        return returnXmlDocument;
      }
      //
      // do work - process workbox
      try
      {
        List<string> deniedFields = new List<string>();
        bool isWorkBox = false;
        if (_fromForm)
        {
          SPList list = SPContext.Current.Web.Lists[_listID];
          SPListItem item = list.GetItemById(_itemID);
          WBFieldPermissions p = new WBFieldPermissions(item);
          if (p.IsWorkBox)
          {
            foreach (SPField field in list.Fields)
            {
              // Read only means edit denied but display allowed; fully hidden fields are left to
              // GetHiddenFields.
              if (!p.IsListFieldEditAllowed(field.InternalName) &&
                   p.IsListFieldDisplayAllowed(field.InternalName))
                deniedFields.Add(field.InternalName);
            }
            isWorkBox = true;
          }
        }
        //
        // do work - other permissions
        //
        if (!isWorkBox)
        {
          ContentTypeManager ctManager = new ContentTypeManager(SPContext.Current.Web, this._listID, SPContext.Current.Web.CurrentUser, _ctId);
          // Edit mode is used here. The workbox branch drops fields that cannot be displayed, but
          // this list is returned as ContentTypeManager gives it, without that filter.
          deniedFields = ctManager.GetDeniedFields(SPContext.Current.Web.CurrentUser, SCPPermissionMode.Edit, "", true);
        }
        //
        // write output
        statusNode.InnerText = "Success";
        //
        if (deniedFields != null)
        {
          foreach (string field in deniedFields)
          {
            try
            {
              XmlNode xmlFieldRef = returnXmlDocument.CreateElement("FieldRef");
              XmlAttribute xmlFieldName = returnXmlDocument.CreateAttribute("Name");
              xmlFieldName.Value = field;
              xmlFieldRef.Attributes.Append(xmlFieldName);
              fieldsNode.AppendChild(xmlFieldRef);
            }
            catch (Exception ex)
            {
              log.High("XmlNode: " + field + " error. " + ex.Message);
              continue;
            }
          }
        }
      }
      catch (Exception)
      {
        // Same error shape as GetHiddenFields: Status Error, with ReadOnlyFields still present.
        statusNode.InnerText = "Error";
      }
      //
      resultNode.AppendChild(statusNode);
      resultNode.AppendChild(fieldsNode);
      returnXmlDocument.AppendChild(resultNode);
      return returnXmlDocument;
    }

    /// <summary>
    /// Combines both queries in one response, HiddenFields then ReadOnlyFields, so the license and
    /// the workbox item are checked once for both lists.
    /// </summary>
    public XmlDocument GetAllDisallowedFields()
    {
      XmlDocument returnXmlDocument = new XmlDocument();
      XmlNode resultNode = returnXmlDocument.CreateElement("Result");
      XmlNode statusNode = returnXmlDocument.CreateElement("Status");
      XmlNode hiddenFieldsNode = returnXmlDocument.CreateElement("HiddenFields");
      XmlNode readOnlyFieldsNode = returnXmlDocument.CreateElement("ReadOnlyFields");
      statusNode.InnerText = "NotInstalled";
      //
      // check if SCP is installed
      if (!IsSCPInstalled)
      {
        resultNode.AppendChild(statusNode);
        resultNode.AppendChild(hiddenFieldsNode);
        resultNode.AppendChild(readOnlyFieldsNode);
        returnXmlDocument.AppendChild(resultNode);
        return returnXmlDocument;
      }
      //
      // do work - process workbox
      try
      {
        List<string> hiddenFields = new List<string>();
        List<string> readOnlyFields = new List<string>();
        bool isWorkBox = false;
        if (_fromForm)
        {
          SPList list = SPContext.Current.Web.Lists[_listID];
          SPListItem item = list.GetItemById(_itemID);
          WBFieldPermissions p = new WBFieldPermissions(item);
          if (p.IsWorkBox)
          {
            foreach (SPField field in list.Fields)
            {
              // One pass sorts each edit-denied field into at most one list. Example: edit denied
              // and display allowed gives read only; both denied gives hidden; edit allowed gives
              // neither.
              if (!p.IsListFieldEditAllowed(field.InternalName))
              {
                if (p.IsListFieldDisplayAllowed(field.InternalName))
                  readOnlyFields.Add(field.InternalName);
                else
                  hiddenFields.Add(field.InternalName);
              }
            }
            isWorkBox = true;
          }
        }
        //
        // do work - other permissions
        //
        if (!isWorkBox)
        {
          ContentTypeManager ctManager = new ContentTypeManager(SPContext.Current.Web, this._listID, SPContext.Current.Web.CurrentUser, _ctId);
          // Two queries on the same manager: Display mode gives the hidden list and Edit mode
          // gives the read-only list.
          hiddenFields = ctManager.GetDeniedFields(SPContext.Current.Web.CurrentUser, SCPPermissionMode.Display, "", true);
          readOnlyFields = ctManager.GetDeniedFields(SPContext.Current.Web.CurrentUser, SCPPermissionMode.Edit, "", true);
        }
        //
        // write output
        statusNode.InnerText = "Success";
        //
        if (readOnlyFields != null)
        {
          // Read-only nodes are built first, but output order is fixed by the appends at the end,
          // where HiddenFields precedes ReadOnlyFields.
          foreach (string field in readOnlyFields)
          {
            try
            {
              XmlNode xmlFieldRef = returnXmlDocument.CreateElement("FieldRef");
              XmlAttribute xmlFieldName = returnXmlDocument.CreateAttribute("Name");
              xmlFieldName.Value = field;
              xmlFieldRef.Attributes.Append(xmlFieldName);
              readOnlyFieldsNode.AppendChild(xmlFieldRef);
            }
            catch (Exception ex)
            {
              log.High("XmlNode: " + field + " error. " + ex.Message);
              continue;
            }
          }
        }
        if (hiddenFields != null)
        {
          foreach (string field in hiddenFields)
          {
            try
            {
              XmlNode xmlFieldRef = returnXmlDocument.CreateElement("FieldRef");
              XmlAttribute xmlFieldName = returnXmlDocument.CreateAttribute("Name");
              xmlFieldName.Value = field;
              xmlFieldRef.Attributes.Append(xmlFieldName);
              hiddenFieldsNode.AppendChild(xmlFieldRef);
            }
            catch (Exception ex)
            {
              log.High("XmlNode: " + field + " error. " + ex.Message);
              continue;
            }
          }
        }
      }
      catch (Exception)
      {
        // Status becomes Error; both lists are still appended with whatever nodes were already
        // added.
        statusNode.InnerText = "Error";
      }
      //
      resultNode.AppendChild(statusNode);
      resultNode.AppendChild(hiddenFieldsNode);
      resultNode.AppendChild(readOnlyFieldsNode);
      returnXmlDocument.AppendChild(resultNode);
      return returnXmlDocument;
    }

    /// <summary>
    /// Returns both denied and read only fields. Used by views
    /// </summary>
    /// <returns></returns>
    public XmlDocument GetPermissionsForViews()
    {
      // Unlike the form methods, it ignores _fromForm and workboxes. It loads and synchronizes the
      // ContentTypeManager configuration itself, and it returns empty lists when the manager is
      // disabled or the trial has expired.
      XmlDocument returnXmlDocument = new XmlDocument();
      XmlNode resultNode = returnXmlDocument.CreateElement("Result");
      XmlNode statusNode = returnXmlDocument.CreateElement("Status");
      XmlNode hiddenFieldsNode = returnXmlDocument.CreateElement("HiddenFields");
      XmlNode readOnlyFieldsNode = returnXmlDocument.CreateElement("ReadOnlyFields");
      statusNode.InnerText = "NotInstalled";
      //
      // check if SCP is installed
      if (!IsSCPInstalled)
      {
        resultNode.AppendChild(statusNode);
        resultNode.AppendChild(hiddenFieldsNode);
        resultNode.AppendChild(readOnlyFieldsNode);
        returnXmlDocument.AppendChild(resultNode);
        return returnXmlDocument;
      }
      //
      // do work - other permissions
      try
      {
        // Set when the manager is disabled or Trial.Expired() is true. The lists then stay empty
        // and Status is still Success.
        bool stop = false;
        List<string> hiddenFields = new List<string>();
        List<string> readOnlyFields = new List<string>();
        SPWeb web = SPContext.Current.Web;
        // Stays null when there is no current user, because that case takes the non-elevated
        // branch below.
        SPSecurity.CodeToRunElevated runElevated = null;
        
        // For a signed-in user, the configuration is read from a site and web reopened under
        // elevated privileges; with no current user, the context web is used directly.
        if (web.CurrentUser != null)
        {
          runElevated = delegate()
          {
            // In case this web site is opened under other then current login (parameter login or TrustedSiteLogin)

            // This is known issue with SPContext.CurrentWeb property:
            //   if current web is opened under different login than current web, requested property returns null
            // In order to prevent this, we need to open new SPSite and SPWeb under the correct identity:
            using (SPSite site = new SPSite(SPContext.Current.Site.ID))
            {
              using (SPWeb runInElevateWeb = site.OpenWeb(web.ID))
              {
                // This constructor takes no user or content type id, unlike the form methods; the
                // user is passed to GetDeniedFields instead.
                ContentTypeManager ctManager = new ContentTypeManager(runInElevateWeb, this._listID);
                // get the configuration with the proper identity
                if (!ctManager.Enabled || Trial.Expired())
                  stop = true;
                if (!stop)
                {
                  // Load and synchronize failures are only logged; the denied-field queries below
                  // still run on whatever configuration the manager holds.
                  try
                  {
                    ctManager.LoadConfiguration();
                    ctManager.Synchronize(false);
                  }
                  catch (Exception ex)
                  {
                    log.Unexpected("ContentTypeManager synchronization failed" + ex.Message);
                  }
                  // web is the captured context web, so permissions are evaluated for the
                  // signed-in user, not the elevated account. The final argument here is false,
                  // while the form methods pass true.
                  hiddenFields = ctManager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Display, "", false);
                  readOnlyFields = ctManager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Edit, "", false);
                }
              }
            }
          };
          // Runs the delegate synchronously, so the captured stop and list variables it assigns
          // are ready when the output is written below.
          SPSecurity.RunWithElevatedPrivileges(runElevated);
        }
        else
        {
          // Same steps as the delegate, without elevation and on the context web.
          ContentTypeManager ctManager = new ContentTypeManager(SPContext.Current.Web, this._listID);
          if (!ctManager.Enabled || Trial.Expired())
            stop = true;
          if (!stop)
          {
            try
            {
              ctManager.LoadConfiguration();
              ctManager.Synchronize(false);
            }
            catch (Exception ex)
            {
              log.Unexpected("ContentTypeManager synchronization failed" + ex.Message);
            }
            hiddenFields = ctManager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Display, "", false);
            readOnlyFields = ctManager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Edit, "", false);
          }
        }
        //
        // write output
        statusNode.InnerText = "Success";
        //
        if (readOnlyFields != null && readOnlyFields.Count > 0)
        {
          // An empty list and a null list both leave ReadOnlyFields with no entries; the Count
          // test only skips the loop.
          foreach (string field in readOnlyFields)
          {
            try
            {
              XmlNode xmlFieldRef = returnXmlDocument.CreateElement("FieldRef");
              XmlAttribute xmlFieldName = returnXmlDocument.CreateAttribute("Name");
              xmlFieldName.Value = field;
              xmlFieldRef.Attributes.Append(xmlFieldName);
              readOnlyFieldsNode.AppendChild(xmlFieldRef);
            }
            catch (Exception ex)
            {
              log.High("XmlNode: " + field + " error. " + ex.Message);
              continue;
            }
          }
        }
        if (hiddenFields != null && hiddenFields.Count > 0)
        {
          foreach (string field in hiddenFields)
          {
            try
            {
              XmlNode xmlFieldRef = returnXmlDocument.CreateElement("FieldRef");
              XmlAttribute xmlFieldName = returnXmlDocument.CreateAttribute("Name");
              xmlFieldName.Value = field;
              xmlFieldRef.Attributes.Append(xmlFieldName);
              hiddenFieldsNode.AppendChild(xmlFieldRef);
            }
            catch (Exception ex)
            {
              log.High("XmlNode: " + field + " error. " + ex.Message);
              continue;
            }
          }
        }
      }
      catch (Exception)
      {
        // Exceptions not handled inside the delegate or the branch, including from elevation or
        // the manager, end here and set Status to Error.
        statusNode.InnerText = "Error";
      }
      //
      resultNode.AppendChild(statusNode);
      resultNode.AppendChild(hiddenFieldsNode);
      resultNode.AppendChild(readOnlyFieldsNode);
      returnXmlDocument.AppendChild(resultNode);
      //
      return returnXmlDocument;
    }

    #endregion
  }
}
