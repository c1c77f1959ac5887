// The host's commands on the farm (see Program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;

namespace SharePointHost
{
    /// <summary>
    /// Runs the host's commands in this process on the in-memory farm, not through SharePoint's own
    /// tools and timer service. Each command writes at least one line to the given writer and
    /// yields 0 or 1. Any exception is caught, unwrapped from a TargetInvocationException, printed
    /// with the command, and turned into 1 instead of escaping.
    /// </summary>
    internal static class Commands
    {
        /// <summary>Runs one command; 0 when it did what it was asked, else 1.</summary>
        internal static int Run(string[] command, TextWriter output)
        {
            try
            {
                switch (command[0] + " " + (command.Length > 1 ? command[1] : string.Empty))
                {
                    case "feature activate":
                        (command.Length > 3 ? new SPSite(command[3]).Features : SPWebService.ContentService.Features).Add(new Guid(command[2]));
                        output.WriteLine("Feature {0} activated.", command[2]);
                        return 0;
                    case "feature deactivate":
                        (command.Length > 3 ? new SPSite(command[3]).Features : SPWebService.ContentService.Features).Remove(new Guid(command[2]));
                        output.WriteLine("Feature {0} deactivated.", command[2]);
                        return 0;
                    case "feature install":
                    case "feature uninstall":
                        SPFeatureCollection.Install(new Guid(command[2]), command[1] == "install");
                        output.WriteLine("Feature {0} {1}ed.", command[2], command[1]);
                        return 0;
                    case "job run":
                        return RunJob(command[2], output);
                    case "item delete":
                        OpenWeb(command[2]).Lists[command[3]].GetItemById(int.Parse(command[4])).Delete();
                        output.WriteLine("Item {0} deleted.", command[4]);
                        return 0;
                }
                if (command[0] == "workflow")
                {
                    return RunWorkflow(command[1], command[2], command[3], int.Parse(command[4]), output);
                }
                output.WriteLine("Unknown command: " + string.Join(" ", command));
                return 1;
            }
            catch (Exception ex)
            {
                Exception cause = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                output.WriteLine("{0} failed: {1}", string.Join(" ", command), cause.Message);
                return 1;
            }
        }

        internal static SPWeb OpenWeb(string url)
        {
            using (var site = new SPSite(url))
            {
                return site.AllWebs.First(w => w.Url.Equals(url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Runs the job of that name, listed as running meanwhile, as the timer service would.</summary>
        private static int RunJob(string name, TextWriter output)
        {
            var applications = new List<SPWebApplication> { SPAdministrationWebApplication.Local };
            applications.AddRange(SPWebService.ContentService.WebApplications);
            SPJobDefinition job = applications.SelectMany(a => a.JobDefinitions).FirstOrDefault(j => j.Name == name);
            if (job == null)
            {
                output.WriteLine("No job {0}.", name);
                return 1;
            }
            var running = new SPRunningJob(job);
            FarmFile.RunningJobs.Add(running);
            try
            {
                job.Execute(Guid.NewGuid());
            }
            finally
            {
                FarmFile.RunningJobs.Remove(running);
            }
            output.WriteLine("Job {0} ran.", name);
            return 0;
        }

        private static int RunWorkflow(string association, string webUrl, string listTitle, int itemId, TextWriter output)
        {
            SPWeb web = OpenWeb(webUrl);
            SPList list = web.Lists[listTitle];
            SPWorkflowAssociation found = list.WorkflowAssociations.FirstOrDefault(a => a.Name == association);
            if (found == null)
            {
                throw new ArgumentException("No workflow association " + association + " on " + listTitle);
            }
            SPWorkflow workflow = web.Site.WorkflowManager.StartWorkflow(list.GetItemById(itemId), found, string.Empty);
            WorkflowInstance instance = FarmFile.Workflows[workflow.InstanceId];
            output.WriteLine("Workflow {0}: {1}", workflow.InstanceId, instance.Status);
            if (instance.Error != null)
            {
                output.WriteLine("Error: {0}", instance.Error.Message);
            }
            var fields = instance.Root.GetType().GetProperty("WorkflowFields");
            if (fields != null)
            {
                foreach (WorkflowDataField field in (IEnumerable<WorkflowDataField>)fields.GetValue(instance.Root, null))
                {
                    output.WriteLine("{0} = {1}", field.Name, new ActivityBind(instance.Root.Name, field.Name).GetRuntimeValue(instance.Root));
                }
            }
            return instance.Status == WorkflowStatus.Completed ? 0 : 1;
        }
    }
}
