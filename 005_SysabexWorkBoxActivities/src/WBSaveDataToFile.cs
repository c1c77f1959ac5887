/*
 * Workflow activity that saves the string in ContextData as a UTF-8 file inside the
 * WorkBoxWorkflows folder of the workflow's web, naming the file after the running workflow's ID.
 * Execute runs elevated and reopens the site and web by the IDs in __Context. It then overwrites
 * the existing file, or adds a new one when that attempt throws. The other members are dependency
 * properties the designer binds, including the context and activation properties that Execute
 * reads. The snapshot members hand the activity to SnapshotHelper to satisfy WBIInternalActivity.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Sysabex.WorkBox.Common;

namespace Sysabex.WorkBox.Activities
{
    [WBSharePointLogger(WBLogSource.Workflow, WBLogLevel.Medium, "w3wp.exe")]
    [WBMailLoggerAttribute("activity.owner2@mail.example", WBLogSource.Workflow)]
    [DisplayName("Save Data To File")]
	public sealed class WBSaveDataToFile : Activity, WBIInternalActivity
	{
		public WBSaveDataToFile()
		{
		}

		/// <summary>
		/// _Snapshots is created on the first read of Snapshots, so callers get an empty list to
		/// start with and never null.
		/// </summary>
		private List<string> _Snapshots;

		public List<string> Snapshots
		{
			get
			{
				if (_Snapshots == null)
				{
					_Snapshots = new List<string>();
				}
				return _Snapshots;
			}
		}

		/// <summary>
		/// CreateSnapshot and PermanentState both pass this activity to SnapshotHelper, which
		/// decides what is captured.
		/// </summary>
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

		
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
		{
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				// The site and web are reopened by ID inside the elevated delegate, so the writes
				// run with elevated rights instead of through the workflow user's objects.
				using (SPSite site = new SPSite(this.__Context.Site.ID))
				{
					site.AllowUnsafeUpdates = true;
					using (SPWeb web = site.AllWebs[this.__Context.Web.ID])
					{
						web.AllowUnsafeUpdates = true;
						// The folder is looked up by the name "WorkBoxWorkflows" among the web's
						// top-level folders.
						SPFolder folder = web.Folders["WorkBoxWorkflows"];
						try
						{
							// The file name comes from the WorkflowId in __ActivationProperties,
							// not from the WorkflowID property. Each workflow instance therefore
							// has one file, which is rewritten every time this activity runs.
							SPFile upfile = folder.Files[this.__ActivationProperties.WorkflowId.ToString()];
							upfile.SaveBinary(System.Text.Encoding.UTF8.GetBytes(this.ContextData));
							upfile.Update();
						}
						catch
						{
							// Any exception from the lookup, from SaveBinary or from Update lands
							// here, including a missing file. Add is called with overwrite true,
							// so it creates the file or replaces an existing one. Folder.Update
							// then saves the folder.
							folder.Files.Add(this.__ActivationProperties.WorkflowId.ToString(), System.Text.Encoding.UTF8.GetBytes(this.ContextData), true);
							folder.Update();
						}
						web.AllowUnsafeUpdates = false;
					}
					site.AllowUnsafeUpdates = false;
				}
			});

			// Closed is returned once the delegate returns. An exception thrown by Add in the
			// catch block is not handled here.
			return ActivityExecutionStatus.Closed;
		}

        /// <summary>
        /// The double-underscore properties carry workflow context and activation data. Of these,
        /// Execute reads only __Context and __ActivationProperties.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(Microsoft.SharePoint.WorkflowActions.WorkflowContext), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));
        public static DependencyProperty __ActivationPropertiesProperty = DependencyProperty.Register("__ActivationProperties", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));
        public static DependencyProperty __ListProperty = DependencyProperty.Register("__List", typeof(System.String), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));
        /// <summary>
        /// __ItemId reads -1 when it has not been set.
        /// </summary>
        public static DependencyProperty __ItemIdProperty = DependencyProperty.Register("__ItemId", typeof(System.Int32), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile), new PropertyMetadata(-1));
        public static DependencyProperty __InitParamsProperty = DependencyProperty.Register("__InitParams", typeof(Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));
        public static DependencyProperty __WorkflowIdProperty = DependencyProperty.Register("__WorkflowId", typeof(System.Guid), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));

        /// <summary>
        /// ContextData is the text written to the file. WorkflowID is registered and marked
        /// required, but Execute takes the file name from __ActivationProperties instead.
        /// </summary>
        public static DependencyProperty ContextDataProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ContextData", typeof(string), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));
        public static DependencyProperty WorkflowIDProperty = System.Workflow.ComponentModel.DependencyProperty.Register("WorkflowID", typeof(System.Guid), typeof(Sysabex.WorkBox.Activities.WBSaveDataToFile));
        
        [ValidationOption(ValidationOption.Required)]
        public string ContextData
        {
            get
            {
                return ((string)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.ContextDataProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.ContextDataProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public System.Guid WorkflowID
        {
            get
            {
                return ((System.Guid)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.WorkflowIDProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.WorkflowIDProperty, value);
            }
        }

        /// <summary>
        /// __Context is required because Execute dereferences its Site and Web IDs.
        /// </summary>
        [ValidationOption(ValidationOption.Required)]
        public Microsoft.SharePoint.WorkflowActions.WorkflowContext __Context
        {
            get
            {
                return ((Microsoft.SharePoint.WorkflowActions.WorkflowContext)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ContextProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ContextProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public string __List
        {
            get
            {
                return ((string)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ListProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ListProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public int __ItemId
        {
            get
            {
                return ((int)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ItemIdProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ItemIdProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Required)]
        public Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties __ActivationProperties
        {
            get
            {
                return ((Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ActivationPropertiesProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__ActivationPropertiesProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties __InitParams
        {
            get
            {
                return ((Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__InitParamsProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__InitParamsProperty, value);
            }
        }

        [ValidationOption(ValidationOption.Optional)]
        public System.Guid __WorkflowId
        {
            get
            {
                return ((System.Guid)(base.GetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__WorkflowIdProperty)));
            }
            set
            {
                base.SetValue(Sysabex.WorkBox.Activities.WBSaveDataToFile.__WorkflowIdProperty, value);
            }
        }
    }
}
