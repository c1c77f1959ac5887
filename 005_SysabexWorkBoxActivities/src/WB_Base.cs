/*
 * Option enums shared by the WorkBox activities, and the interface that gives each activity its
 * workflow context: the list name, item id, SharePoint workflow context, activation properties and
 * workflow id, on top of WBISnapshotable. A small settings holder is also declared here.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Sysabex.WorkBox.Activities;
using System.Workflow.ComponentModel;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.SharePoint.Utilities;
using Sysabex.WorkBox.Common;
using Microsoft.SharePoint.WorkflowActions;
using System.Workflow.ComponentModel.Compiler;

namespace Sysabex.WorkBox.Activities
{
    internal enum ListSourceOption
    {
        None = 0,
        TheSameList = 1,
        AnotherList = 2,
        ShareFolder = 3
    }

    /// <summary>
    /// No member has the value 0, so an unset field of this type holds a value that matches none of
    /// the named options.
    /// </summary>
    internal enum AcceptItemOption
    {
        Approved = 1,
        Denied = 2,
        Pending = 3
    }

    internal enum CheckOutOption
    {
        None = 0,
        UndoCheckOut = 1,
        CheckOut = 2,
        CheckIn = 3
    }

    public enum CopyFileOption
    {
        Override = 1,
        Skip = 2,
        Rename = 3
    }

    /// <summary>
    /// Implementers expose the context of the running workflow instance through these properties,
    /// so activities can reach the current list item and workflow.
    /// </summary>
    public interface WBIActivity : WBISnapshotable
    {
        string __List { get; set; }
        int __ItemId { get; set; }
        WorkflowContext __Context { get; set; }
        Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties __InitParams { get; set; }
        Guid __WorkflowId { get; set; }
    }

    /// <summary>
    /// An activity that works on the workflow's own data rather than on SharePoint content; it
    /// carries the same context as any WorkBox activity.
    /// </summary>
    public interface WBIInternalActivity : WBIActivity
    {
    }
}
namespace Macrobject.Obfuscator
{
    /// <summary>
    /// Plain holder for a page title and a home page, both exposed as public fields with no checks.
    /// </summary>
    public class SiteHomeSettings
    {
        public string PageTitle;
        public string HomePage;
    }
}
