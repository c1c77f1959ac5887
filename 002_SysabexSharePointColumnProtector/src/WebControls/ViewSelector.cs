/*
 * Hides or locks list columns in the list view web part that hosts this view selector menu, based
 * on the current user's column permissions. OnLoad checks the feature, the list's protection
 * settings and the trial. It then computes the display-denied and edit-denied column lists and
 * stores them in fields, which the PreRender handler later reads. PreRender reaches the hosting
 * ListViewWebPart eight parents up and rewrites its private schema or view through reflection:
 * grid views get Hidden or ReadOnly attributes, and other views lose denied columns from
 * ViewFields and GroupBy. When a view cannot be altered and some columns are denied for display,
 * the part shows a no-permissions message instead of data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Sysabex.SharePointColumnProtectorPro.Common;
using Sysabex.SharePointColumnProtectorPro.Resources;
using Sysabex.SharePointColumnProtectorPro.Business;
using Microsoft.SharePoint.WebPartPages;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.SharePoint.Utilities;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
  public class ViewSelector : ViewSelectorMenu
  {
    #region Fields
    /// <summary>
    /// Query-string key whose value, when it parses as true, forces the grid branch in PreRender.
    /// </summary>
    private const string showInGrid = "ShowInGrid";
    /// <summary>
    /// Internal names of columns the current user may not see; null when GetDeniedFields returns
    /// null, and compared against SPField.InternalName throughout.
    /// </summary>
    private List<string> deniedReadColumns = new List<string>();
    /// <summary>
    /// Internal names of columns the current user may not edit; a column that is in both lists is
    /// treated as hidden, not read-only.
    /// </summary>
    private List<string> deniedEditColumns = new List<string>();
    private List<string> hiddenFields = new List<string>();
    private List<string> allDisallowedFields = new List<string>();
    /// <summary>
    /// Set in OnLoad from the ShowInGrid query value; when true, PreRender treats the part as a
    /// grid view whatever its actual type.
    /// </summary>
    bool isReadOnlyMode;
    bool isGridViewMode;
    /// <summary>
    /// The web part's view type captured in OnLoad before Gantt and Chart views are switched to
    /// Html, so PreRender can still tell they were Gantt or Chart.
    /// </summary>
    ViewType viewType;

    SCPLogger Log = new SCPLogger("ViewSelector");
    #endregion

    protected override void OnLoad(EventArgs e)
    {
      Log.Verbose($"-------  ViewSelector start ------- ");

      // Without the site collection feature the control behaves like the base menu and nothing is
      // filtered.
      if (!FeatureHelper.ScpFeatureActivated(SPContext.Current))
      {
        Log.High("SCP is not activated on {0} -> To enable SCP permissions go to site collection features page and activate it.", SPContext.Current.Site.Url);
        Log.Verbose($"-------  ViewSelector end ------- ");
        base.OnLoad(e);
        return;
      }

      try
      {

        SPWeb web = SPControl.GetContextWeb(this.Context);

        // For signed-in users the configuration is read under elevated privileges; anonymous
        // requests use the current web as it is.
        if (web.CurrentUser != null)
        {
          // A return inside the delegate only leaves the delegate, so this flag carries the early
          // exit out to OnLoad.
          bool stop = false;
          SPSecurity.RunWithElevatedPrivileges(() =>
          {
            // New SPSite and SPWeb objects are opened inside the delegate so they run under the
            // elevated identity, and the using blocks dispose them before the delegate ends.
            using (var site = new SPSite(SPContext.Current.Site.ID))
            {
              using (var actweb = site.OpenWeb(Web.ID))
              {
                ContentTypeManager manager = new ContentTypeManager(actweb, ListId);

                if (!manager.Enabled || Trial.Expired())
                {
                  stop = true;
                  return;
                }

                // A synchronization failure is only logged, and the denied fields are still
                // computed from whatever configuration the manager holds.
                try { 
                    manager.LoadConfiguration();
                    manager.Synchronize(false);
                }
                catch (Exception ex) {
                  Log.Unexpected("ContentTypeManager synchronization failed" + ex.Message);
                }

                isReadOnlyMode = GetIsReadOnlyMode();
                // web.CurrentUser comes from the request's own web, so the lists are computed for
                // the real user even though the manager was built on the elevated web.
                deniedReadColumns = manager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Display, "", false);
                deniedEditColumns = manager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Edit, "", false);

              }
            }


          });

          if (stop)
          {
            Log.Verbose($"-------  ViewSelector end ------- ");
            base.OnLoad(e);
            return;
          }
        }
        else
        {
          ContentTypeManager manager = new ContentTypeManager(Web, ListId);

          if (!manager.Enabled || Trial.Expired())
          {
            Log.Verbose($"-------  ViewSelector end ------- ");
            base.OnLoad(e);
            return;
          }

          try { 
              manager.LoadConfiguration();
              manager.Synchronize(false);
          }
          catch (Exception ex) { 
              Log.Unexpected("ContentTypeManager synchronization failed" + ex.Message);
          }


          isReadOnlyMode = GetIsReadOnlyMode();
          deniedReadColumns = manager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Display, "", false);
          deniedEditColumns = manager.GetDeniedFields(web.CurrentUser, SCPPermissionMode.Edit, "", false);
        }

        // Neither list was produced, so nothing is filtered.
        if (deniedReadColumns == null && deniedEditColumns == null)
        {
          Log.Verbose($"-------  ViewSelector end ------- ");
          base.OnLoad(e);
          return;
        }

        if (deniedReadColumns != null)
        {
          string hiddenColumns = string.Empty;
          // Builds a string such as 'Salary','Bonus', with a trailing comma; it is used only for
          // the verbose log.
          foreach (var item in deniedReadColumns)
          {
            hiddenColumns += "'" + item + "',";
          }

          if (web.CurrentUser != null)
          {
            Log.Verbose("Hidden columns for user {0}: {1}", web.CurrentUser.LoginName, hiddenColumns);
          }
          else
          {
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
              Log.Verbose("Hidden columns for user {0}: {1}", HttpContext.Current.User.Identity.Name, hiddenColumns);
            }
            else
            {
              Log.Verbose("Hidden columns for Anonymous user: {0}", hiddenColumns);
            }
          }
        }

        if (deniedEditColumns != null)
        {
          string roColumns = string.Empty;
          // Columns that are also denied for display are left out of the read-only log string,
          // since they will be hidden anyway.
          foreach (var item in deniedEditColumns)
          {
            if ((deniedReadColumns != null) && !deniedReadColumns.Contains(item))
            {
              roColumns += "'" + item + "',";
            }
          }

          if (web.CurrentUser != null)
          {
            Log.Verbose("ReadOnly columns for user {0}: {1}", web.CurrentUser.LoginName, roColumns);
          }
          else
          {
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
              Log.Verbose("ReadOnly columns for user {0}: {1}", HttpContext.Current.User.Identity.Name, roColumns);
            }
            else
            {
              Log.Verbose("ReadOnly columns for Anonymous user: {0}", roColumns);
            }
          }
        }

        // The hosting web part sits eight levels up the control tree; a different hierarchy makes
        // the cast fail, and the outer catch logs it.
        ListViewWebPart listviwepart = (ListViewWebPart)this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;

        // Gantt and Chart views with no hidden columns are left untouched, even when some columns
        // are read-only.
        if (listviwepart.ViewType == ViewType.Gantt || listviwepart.ViewType == ViewType.Chart)
        {
          if ((deniedReadColumns == null) || ((deniedReadColumns != null) && (deniedReadColumns.Count == 0)))
          {
            Log.Verbose($"-------  ViewSelector end ------- ");
            base.OnLoad(e);
            return;
          }
        }

        // Handlers are attached only once protection applies; the PreRender handler on the web
        // part does the actual rewriting, using the fields set above.
        Page.LoadComplete += new EventHandler(ViewSelector_Page_LoadComplete);
        this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent.PreRender += new EventHandler(this.ViewSelector_PreRender);
        this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Load += new EventHandler(ViewSelector_Load);

        viewType = listviwepart.ViewType;

        // Gantt and Chart views are switched to Html and their cached private htmlView is cleared;
        // PreRender later replaces their output with the no-permissions message through
        // SetHtmlView.
        if (listviwepart.ViewType == ViewType.Gantt || listviwepart.ViewType == ViewType.Chart)
        {
          listviwepart.ViewType = ViewType.Html;
          FieldInfo finfo = listviwepart.GetType().GetField("htmlView", BindingFlags.NonPublic | BindingFlags.Instance);
          finfo.SetValue(listviwepart, null);
          Log.Verbose($"-------  ViewSelector end ------- ");
        }
      }
      catch (Exception ex)
      {
        // A failure here is logged and the base OnLoad still runs, so the view stays unfiltered
        // unless the PreRender handler was attached before the failure.
        Log.Unexpected(ex.Message);
        Log.Verbose($"-------  ViewSelector end ------- ");
      }
      base.OnLoad(e);
    }

    #region Hidden nodes

    void ViewSelector_Page_LoadComplete(object sender, EventArgs e)
    {
    }

    void ViewSelector_Load(object sender, EventArgs e)
    {
    }
    #endregion

    protected override bool OnBubbleEvent(object source, EventArgs args) { return base.OnBubbleEvent(source, args); }
    protected override void SetMenuItemProperties() { base.SetMenuItemProperties(); }
    protected override void DataBind(bool raiseOnDataBinding) { base.DataBind(raiseOnDataBinding); }
    protected override void DataBindChildren() { base.DataBindChildren(); }

    protected void ViewSelector_PreRender(object sender, EventArgs e)
    {
      // Same eight-level walk as in OnLoad to reach the web part.
      ListViewWebPart listviewpart = (ListViewWebPart)this.Parent.Parent.Parent.Parent.Parent.Parent.Parent.Parent;

      #region Set GridView

      #region For Sharepoint Foundation view 

      // The original schema is kept so the catch block can restore it when rewriting fails and
      // nothing is denied for display.
      string originalListSchemaXml = listviewpart.ListViewXml;
      ViewType originalViewType = listviewpart.ViewType;
            
      try
      {
        // ShowInGrid=true sends control into the grid branch below even when the part's current
        // type differs.
        if (isReadOnlyMode)
        {
          originalViewType = ViewType.Grid;
        }

        // Reaching this point with Gantt or Chart means display-denied columns exist, because
        // OnLoad returned early otherwise; these views are replaced by the message rather than
        // filtered column by column.
        if (viewType == ViewType.Gantt || viewType == ViewType.Chart)
        {
          SetHtmlView(listviewpart);
          Log.Verbose($"-------  ViewSelector end ------- ");
          return;
        }

        XmlDocument doc = null;
        SPView spview = null;
        SPView alteredSpView = null;
        bool isGroupBymodified = false;

        // For grid views the private listSchemaXML field is read and its Field nodes are marked.
        // Other types are rewritten only when something is denied for display, so read-only
        // columns alone leave them as they are.
        if (originalViewType == ViewType.Grid)
        {
          string listSchemaXml = typeof(ListViewWebPart).InvokeMember(
            "listSchemaXML",
            BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic,
            null, listviewpart, null).ToString();

          doc = GetDocument(listviewpart, listSchemaXml);
        }
        else if (deniedReadColumns != null && deniedReadColumns.Count > 0)
        {
          spview = (SPView)typeof(ListViewWebPart).InvokeMember(
            "view",
            BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic,
            null, listviewpart, null);

          doc = GetDocument(listviewpart, spview, out alteredSpView, out isGroupBymodified);
        }

        // doc is null when GetDocument failed or when neither branch above ran.
        if (doc != null)
        {
          listviewpart.ViewType = originalViewType;

          switch (originalViewType)
          {
            case ViewType.Grid:
              typeof(ListViewWebPart).InvokeMember("listSchemaXML",
              BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic,
              null, listviewpart, new object[] { doc.OuterXml });
              break;

            case ViewType.Html:

              // When a grouped-by column was removed, the part shows the no-permissions message
              // instead of a regrouped view.
              if (isGroupBymodified)
              {
                SetHtmlView(listviewpart);
                break;
              }
              
              try {
                // Writing the altered view back into the private field is attempted, but any
                // failure is ignored; the render below still uses the edited ListViewXml.
                typeof(ListViewWebPart).InvokeMember("view", BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic, null, listviewpart, new object[] { alteredSpView });
              } catch (Exception) {}
                
              // RenderView is invoked after ListViewXml is replaced, so the cached htmlView holds
              // output built from the filtered schema.
              listviewpart.ListViewXml = doc.OuterXml;
              object htmlView = typeof(ListViewWebPart).InvokeMember("RenderView",
              BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
              null, listviewpart, null);

              // set the htmlView private variable
              typeof(ListViewWebPart).InvokeMember("htmlView", BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic, null, listviewpart, new object[] { htmlView });
              break;
            default:
              SetHtmlView(listviewpart);
              break;
          }
        }
        else if ((deniedReadColumns != null) && (deniedReadColumns.Count > 0))
        {
          SetHtmlView(listviewpart);
        }
      }
      catch (Exception ex)
      {
        Log.Unexpected(ex.Message);

        // With display-denied columns the message is shown instead of restoring the original
        // schema, so a failed rewrite does not render those columns.
        if ((deniedReadColumns != null) && (deniedReadColumns.Count > 0))
        {
          try
          {
            SetHtmlView(listviewpart);
          }
          catch (Exception ex2)
          {
            Log.Unexpected(ex2.Message);
          }
          Log.Verbose($"-------  ViewSelector end ------- ");
          return;
        }

        // Nothing is denied for display here, so the original schema is put back and the view is
        // rendered as it was.
        listviewpart.ListViewXml = originalListSchemaXml;

        try
        {
          switch (originalViewType)
          {
            case ViewType.Grid:
              typeof(ListViewWebPart).InvokeMember("listSchemaXML",
              BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic,
              null, listviewpart, new object[] { originalListSchemaXml });
              break;

            case ViewType.Html:
              listviewpart.ListViewXml = originalListSchemaXml;
              object htmlView = typeof(ListViewWebPart).InvokeMember("RenderView",
              BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
              null, listviewpart, null);

              // set the htmlView private variable
              typeof(ListViewWebPart).InvokeMember("htmlView", BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic, null, listviewpart, new object[] { htmlView });

              break;

            default:
              SetHtmlView(listviewpart);
              break;
          }
        }
        catch (Exception ex1)
        {
          Log.Unexpected(ex1.Message);
        }
      }
      #endregion

      #endregion
      Log.Verbose($"-------  ViewSelector end ------- ");
    }

    /// <summary>
    /// Sets html view between open and closing tag of ListView Webpart
    /// </summary>
    /// <param name="listviewpart">ListViewWebPart</param>
    void SetHtmlView(ListViewWebPart listviewpart)
    {
      listviewpart.ViewType = ViewType.Html;
      // Both private fields are looked up by name through reflection; GetField returns null for a
      // name it cannot find, and SetValue would then throw to the caller's catch.
      FieldInfo msgFieldInfo = listviewpart.GetType().GetField("message", BindingFlags.NonPublic | BindingFlags.Instance);
      msgFieldInfo.SetValue(listviewpart, Sysabex_SharepointColumnProtectorPro.ViewSelector_NoPermissionsText);

      FieldInfo fInfo = listviewpart.GetType().GetField("htmlView", BindingFlags.NonPublic | BindingFlags.Instance);

      fInfo.SetValue(listviewpart, null);
    }


    XmlDocument GetDocument(ListViewWebPart listviewpart, string listSchemaXml)
    {
      XmlDocument doc = new XmlDocument();

      try
      {
        SPWeb web = SPControl.GetContextWeb(this.Context);
        // ListName is parsed as the list's GUID; a value that is not a GUID makes the constructor
        // throw, and the catch below then returns null.
        SPList list = web.Lists[new Guid(listviewpart.ListName)];

        doc.LoadXml(listSchemaXml);

        // Selects every Field element in the schema, at any depth.
        XmlNodeList nodelist = doc.SelectNodes("//Field");

        if ((nodelist != null) && (nodelist.Count > 0))
        {

          foreach (XmlNode node in nodelist)
          {
            string fname = node.Attributes["Name"].Value;

            SPField splistField = list.Fields.GetField(fname);

            // Display denial wins: such a column gets Hidden=TRUE and is never also marked
            // ReadOnly. For example, Salary in both lists gets only Hidden.
            if (((deniedReadColumns != null) && (deniedReadColumns.Contains(splistField.InternalName))))
            {
              XmlAttribute attr = node.Attributes["Hidden"];
              // An existing attribute is overwritten, so a schema value of FALSE cannot keep the
              // column visible.
              if (attr != null)
              {
                node.Attributes["Hidden"].Value = "TRUE";
              }
              else
              {
                attr = doc.CreateAttribute("Hidden");
                attr.Value = "TRUE";
                node.Attributes.Append(attr);
              }
            }
            else
            {
              if ((deniedEditColumns != null) && (deniedEditColumns.Contains(splistField.InternalName)))
              {
                XmlAttribute attr = node.Attributes["ReadOnly"];
                if (attr != null)
                {
                  node.Attributes["ReadOnly"].Value = "TRUE";
                }
                else
                {
                  attr = doc.CreateAttribute("ReadOnly");
                  attr.Value = "TRUE";
                  node.Attributes.Append(attr);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any error, such as a Field node without a Name attribute, yields null so that PreRender
        // falls back.
        doc = null;
        Log.Unexpected("GetUserGridView error " + ex.Message);
      }

      return doc;
    }
    
    XmlDocument GetDocument(ListViewWebPart listviewpart, SPView originalView, out SPView alteredView, out bool isGroupByModified)
    {
      XmlDocument doc = new XmlDocument();
      isGroupByModified = false;
      // alteredView is the same SPView object as originalView, so the ViewFields deletions and the
      // Query edit below also change the view read from the web part.
      alteredView = originalView;

      try
      {
        SPWeb web = SPControl.GetContextWeb(this.Context);
        SPList list = web.Lists[new Guid(listviewpart.ListName)];

        doc.LoadXml(listviewpart.ListViewXml);

        XmlNode viewFields = doc.SelectSingleNode("//ViewFields");
        List<string> removedFields = new List<string>();

        // Fields are matched in the XML by internal name but recorded under their view-field name,
        // which is what ViewFields.Delete and the GroupBy lookups use.
        foreach (string col in originalView.ViewFields)
        {
          SPField splistField = list.Fields.GetField(col);
          if ((deniedReadColumns != null) && (deniedReadColumns.Contains(splistField.InternalName)))
          {
            XmlNode toRemove = viewFields.SelectSingleNode(string.Format("./FieldRef[@Name='{0}']", splistField.InternalName));
            if (toRemove != null)
            {
              viewFields.RemoveChild(toRemove);
              removedFields.Add(col);
            }
          }
        }

        // Deletions happen after enumeration has finished, so the collection being enumerated is
        // not changed inside the loop.
        foreach (var item in removedFields)
        {
          // A failed delete is ignored, and the XML still lacks the field.
          try { alteredView.ViewFields.Delete(item); }
          catch { }
        }

        if (removedFields.Count > 0)
        {
          try
          {
            // If the schema has no GroupBy, groupByNode is null and each lookup throws into the
            // empty catch, so nothing is removed and isGroupByModified stays false.
            XmlNode groupByNode = doc.SelectSingleNode("//GroupBy");
            foreach (string item in removedFields)
            {
              try
              {
                XmlNode groupBy = groupByNode.SelectSingleNode(string.Format(".//FieldRef[@Name='{0}']", item));
                if (groupBy != null)
                {
                  groupByNode.RemoveChild(groupBy);
                  isGroupByModified = true;
                }
              }
              catch { }
            }

            XmlDocument docView = new XmlDocument();
            // The view Query is a fragment that can hold several sibling elements such as Where
            // and OrderBy, so it is wrapped in a Query root for parsing and the wrapper is
            // stripped afterwards.
            docView.LoadXml("<Query>" + alteredView.Query+"</Query>");

            groupByNode = docView.SelectSingleNode("//GroupBy");
            foreach (string item in removedFields)
            {
              try
              {
                XmlNode groupBy = groupByNode.SelectSingleNode(string.Format(".//FieldRef[@Name='{0}']", item));
                if (groupBy != null)
                {
                  groupByNode.RemoveChild(groupBy);
                }

              }
              catch { }
            }

            // Applies the same removal to the SPView's own query; this step does not affect
            // isGroupByModified.
            alteredView.Query = docView.OuterXml.Replace("<Query>", "").Replace("</Query>", "");
          }
          catch (Exception ex)
          {
            Log.Unexpected("Remove columns in GroupBy  section error " + ex.Message);
          }
        }
      }
      catch (Exception ex)
      {
        // On failure null is returned, and alteredView still refers to the original view with any
        // deletions already made.
        Log.Unexpected("GetUserView error " + ex.Message);
        doc = null;
      }
      return doc;
    }

    private bool GetIsReadOnlyMode()
    {
      bool isReadOnly = false;
      bool tmpShowInGrid;
      // Only a value that bool.TryParse reads as true, such as "true" or "True", turns grid mode
      // on; "1", "yes", any other value or a missing key leave it false.
      if (Page.Request.QueryString[showInGrid] != null && bool.TryParse(Page.Request.QueryString[showInGrid], out tmpShowInGrid))
      {
        if (tmpShowInGrid == true)
        {
          isReadOnly = tmpShowInGrid;
        }
      }

      return isReadOnly;
    }

  }
}
