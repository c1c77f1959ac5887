// Stand-in for the SharePoint host: does SharePoint's part for hosted code, on the in-memory farm of
// the farm file (SP_FARM). Commands:
//   workflow ASSOCIATION WEBURL LIST ITEMID   starts the list's workflow association on the item,
//                                             runs it to its end and prints its status and variables
// Option --save FILE writes the farm, as the command left it, to FILE.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;

namespace SharePointHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var words = new List<string>(args);
            string save = null;
            int option = words.IndexOf("--save");
            if (option >= 0 && option + 1 < words.Count)
            {
                save = words[option + 1];
                words.RemoveRange(option, 2);
            }
            try
            {
                int result;
                switch (words.Count > 0 ? words[0] : string.Empty)
                {
                    case "workflow":
                        result = RunWorkflow(words[1], words[2], words[3], int.Parse(words[4]));
                        break;
                    default:
                        Console.Error.WriteLine("usage: SharePointHost workflow ASSOCIATION WEBURL LIST ITEMID [--save FILE]");
                        return 2;
                }
                if (save != null)
                {
                    FarmFile.Root.Save(save);
                }
                return result;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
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

        private static int RunWorkflow(string association, string webUrl, string listTitle, int itemId)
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
            Console.WriteLine("Workflow {0}: {1}", workflow.InstanceId, instance.Status);
            if (instance.Error != null)
            {
                Console.WriteLine("Error: {0}", instance.Error.Message);
            }
            var fields = instance.Root.GetType().GetProperty("WorkflowFields");
            if (fields != null)
            {
                foreach (WorkflowDataField field in (IEnumerable<WorkflowDataField>)fields.GetValue(instance.Root, null))
                {
                    Console.WriteLine("{0} = {1}", field.Name, new ActivityBind(instance.Root.Name, field.Name).GetRuntimeValue(instance.Root));
                }
            }
            return instance.Status == WorkflowStatus.Completed ? 0 : 1;
        }
    }
}
