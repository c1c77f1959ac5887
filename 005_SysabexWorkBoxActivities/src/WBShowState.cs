/*
 * Shows a workflow's current state in a text column of the list item the workflow runs on. Under
 * elevated privileges, Execute reopens the site and web from __Context and finds the list by
 * ListGuid and the item by ListItemId. It makes sure a column with the internal name
 * WorkflowFieldInternalName exists. If the column is missing, it creates the column hidden from
 * the forms, titles it after the workflow and adds it to the default view. StateName is then
 * written into the item without a normal update. The snapshot members pass their work to
 * SnapshotHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Serialization;
using Sysabex.WorkBox.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;

namespace Sysabex.WorkBox.Activities
{
  /// <summary>
  /// Activity used to display workflow state in a list column.
  /// </summary>
  [DisplayName("Show State")]
  [WBSharePointLogger(WBLogSource.WorkflowActivity, WBLogLevel.Debug, "w3wp.exe"), WBMailLogger("activity.dev@mail.example", WBLogSource.WorkflowActivity, WBLogLevel.Fatal)]
  public sealed class WBShowState : Activity, WBIInternalActivity, WBIActivity, WBISnapshotable
  {
    #region Variables

    private static Type t = typeof(WBShowState);
    public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), t);
    public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), t);
    public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), t);
    public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), t);
    public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(System.Guid), t);
    public static DependencyProperty ListGuidProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ListGuid", typeof(System.Guid), t);
    public static DependencyProperty StateNameProperty = System.Workflow.ComponentModel.DependencyProperty.Register("StateName", typeof(System.String), t);
    public static DependencyProperty WorkflowNameProperty = System.Workflow.ComponentModel.DependencyProperty.Register("WorkflowName", typeof(System.String), t);
    public static DependencyProperty WorkflowFieldInternalNameProperty = System.Workflow.ComponentModel.DependencyProperty.Register("WorkflowFieldInternalName", typeof(System.String), t);
    public static DependencyProperty ListItemIdProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ListItemId", typeof(System.Int32), typeof(Sysabex.WorkBox.Activities.WBShowState));

    /// <summary>
    /// Backing list for Snapshots; it stays null until Snapshots is first read.
    /// </summary>
    private List<string> _Snapshots;

    #endregion Variables

    /// <summary>
    /// Default constructor.
    /// </summary>
    public WBShowState()
      : base()
    {
    }

    #region WBISnapshotable Members
    public List<string> Snapshots
    {
      get
      {
        // The list is created lazily, so callers always get a non-null list they can add to.
        if (this._Snapshots == null)
        {
          this._Snapshots = new List<string>();
        }

        return this._Snapshots;
      }
    }

    public string CreateSnapshot()
    {
      return SnapshotHelper.CreateSnapshot(this);
    }


    public string PermanentState
    {
      get
      {
        return SnapshotHelper.GetPermanentState(this);
      }
    }

    #endregion

    #region WBIActivity Members
    /// <summary>
    /// The work finishes synchronously, so the activity closes in a single Execute call.
    /// </summary>
    protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
    {
      SPSecurity.RunWithElevatedPrivileges(delegate()
      {
        // The site is reopened by id inside the elevated delegate so that it and the web and list
        // taken from it carry the elevated identity; the using blocks dispose them.
        using (SPSite rootSite = new SPSite(__Context.Site.ID))
        {
          // Unsafe updates are allowed on both the site and the web so that the field, view and
          // item writes below are accepted, and both are set back to false after the item write.
          rootSite.AllowUnsafeUpdates = true;

          using (SPWeb currentWeb = rootSite.AllWebs[__Context.Web.ID])
          {
            currentWeb.AllowUnsafeUpdates = true;
            SPList currentList = currentWeb.Lists[ListGuid];
            // Execute reads ListItemId and ListGuid, not __ItemId or __List.
            SPListItem currentListItem = currentList.GetItemById(ListItemId);
            SPField field = null;

            // GetFieldByInternalName throws when no such field exists; the empty catch turns that
            // into null, which selects the creation branch.
            try
            {
              field = currentList.Fields.GetFieldByInternalName(WorkflowFieldInternalName);
            }
            catch
            {
            }

            if (field == null)
            {
              // The given name becomes the new field's display name, and SharePoint derives the
              // internal name from it when the field is added. The lookup below expects that
              // derived name to equal WorkflowFieldInternalName.
              field = currentList.Fields.CreateNewField(SPFieldType.Text.ToString(), WorkflowFieldInternalName);
              // Hiding the field from the new, edit and display forms keeps the state value out of
              // the item forms.
              field.ShowInEditForm = false;
              field.ShowInNewForm = false;
              field.ShowInDisplayForm = false;
              currentList.Fields.Add(field);
              currentList.Update();

              // The field is fetched again after Fields.Add, because the locally created object is
              // not the one held by the list.
              field = currentList.Fields.GetFieldByInternalName(WorkflowFieldInternalName);

              string stateLanguage = "state";
              try
              {
                // With a locale name of exactly pl-PL the suffix becomes "stan". Any other locale,
                // or an exception while reading it, keeps "state".
                if (__Context.Web.Locale.Name.Equals("pl-PL"))
                {
                  stateLanguage = "stan";
                }
              }
              catch
              { }

              // The title can change while the internal name stays the same. WorkflowName
              // "Approval" gives "Approval - state", or "Approval - stan" on a pl-PL web.
              field.Title = WorkflowName + " - " + stateLanguage;
              field.Update();
              currentList.Update();
              // The default view is updated through the field's internal name, so the retitled
              // column appears in the list's main view.
              string internalName = field.InternalName;
              SPView defaultView;
              defaultView = currentList.DefaultView;
              defaultView.ViewFields.Add(internalName);
              defaultView.Update();
            }

            SPFieldUrlValue urlValue = new SPFieldUrlValue();
            urlValue.Description = this.StateName;

            if (__Context.Web.Url.EndsWith("/"))
            {
              urlValue.Url = __Context.Web.Url + "_layouts/WrkStat.aspx";
            }
            else
            {
              urlValue.Url = __Context.Web.Url + "/_layouts/WrkStat.aspx";
            }

            urlValue.Url = urlValue.Url + "?List={" + this.ListGuid.ToString() + "}&WorkflowInstanceID={" + WorkflowInstanceId.ToString() + "}";
            // The item is indexed by the field's display title: the new title for a created field,
            // or the current title for a field that already existed.
            currentListItem[field.Title] = this.StateName;
            // SystemUpdate(false) saves the value without changing the item's Modified or Editor
            // values and without creating a new version.
            currentListItem.SystemUpdate(false);
            currentWeb.AllowUnsafeUpdates = false;
          }

          rootSite.AllowUnsafeUpdates = false;
        }
      });
      return ActivityExecutionStatus.Closed;
    }
    #endregion

    #region WBIInternalActivity Members

    [ValidationOption(ValidationOption.Optional)]
    public String __List
    {
      get
      {
        return ((String)(base.GetValue(Sysabex.WorkBox.Activities.WBShowState.__ListProperty)));
      }
      set
      {
        base.SetValue(Sysabex.WorkBox.Activities.WBShowState.__ListProperty, value);
      }
    }


    [ValidationOption(ValidationOption.Optional)]
    public int __ItemId
    {
      get
      {
        return ((int)(base.GetValue(Sysabex.WorkBox.Activities.WBShowState.__ItemIdProperty)));
      }
      set
      {
        base.SetValue(Sysabex.WorkBox.Activities.WBShowState.__ItemIdProperty, value);
      }
    }


    [ValidationOption(ValidationOption.Optional)]
    public Guid ListGuid
    {
      get
      {
        return (Guid)base.GetValue(WBShowState.ListGuidProperty);
      }
      set
      {
        base.SetValue(WBShowState.ListGuidProperty, value);
      }
    }

    /// <summary>
    /// __Context is the only required internal property, because Execute takes the site id, web id,
    /// web URL and web locale from it.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public WorkflowContext __Context
    {
      get
      {
        return ((Microsoft.SharePoint.WorkflowActions.WorkflowContext)(base.GetValue(Sysabex.WorkBox.Activities.WBShowState.__ContextProperty)));
      }
      set
      {
        base.SetValue(Sysabex.WorkBox.Activities.WBShowState.__ContextProperty, value);
      }
    }

    [ValidationOption(ValidationOption.Optional)]
    public SPWorkflowActivationProperties __InitParams
    {
      get
      {
        return ((SPWorkflowActivationProperties)(base.GetValue(Sysabex.WorkBox.Activities.WBShowState.__InitParamsProperty)));
      }
      set
      {
        base.SetValue(Sysabex.WorkBox.Activities.WBShowState.__InitParamsProperty, value);
      }
    }

    
    [ValidationOption(ValidationOption.Optional)]
    public Guid __WorkflowId
    {
      get
      {
        return ((System.Guid)(base.GetValue(Sysabex.WorkBox.Activities.WBShowState.__WorkflowIdProperty)));
      }
      set
      {
        base.SetValue(Sysabex.WorkBox.Activities.WBShowState.__WorkflowIdProperty, value);
      }
    }
    #endregion

    /// <summary>
    /// Workflow state name.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public String StateName
    {
      get
      {
        return (String)GetValue(StateNameProperty);
      }
      set
      {
        SetValue(StateNameProperty, value);
      }
    }

    /// <summary>
    /// Workflow name to be displayed.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public String WorkflowName
    {
      get
      {
        return (String)GetValue(WorkflowNameProperty);
      }
      set
      {
        SetValue(WorkflowNameProperty, value);
      }
    }

    /// <summary>
    /// Property of internal workflow column name of custom column to be used to display workflow states.
    /// </summary>
    [ValidationOption(ValidationOption.Required)]
    public String WorkflowFieldInternalName
    {
      get
      {
        return (String)GetValue(WorkflowFieldInternalNameProperty);
      }
      set
      {
        SetValue(WorkflowFieldInternalNameProperty, value);
      }
    }

    /// <summary>
    /// Together with ListGuid, this id chooses the item whose state column is written.
    /// </summary>
    [ValidationOption(ValidationOption.Optional)]
    public int ListItemId
    {
      get
      {
        return ((int)(base.GetValue(Sysabex.WorkBox.Activities.WBShowState.ListItemIdProperty)));
      }
      set
      {
        base.SetValue(Sysabex.WorkBox.Activities.WBShowState.ListItemIdProperty, value);
      }
    }
  }
}
