/*
 * Builds a WBXmlManager for each workflow on a list item and keeps only those whose Load
 * succeeded, so positions here need not match the item's Workflows collection.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

namespace Sysabex.WorkBox.Common
{
    public sealed class WBXmlManagerList
    {
        List<WBXmlManager> wbXmlManagerList;

        public WBXmlManagerList(SPListItem item)
        {
            wbXmlManagerList = new List<WBXmlManager>();
            SPWorkflowCollection wfcl = item.Workflows;

            for (int i = 0; i < wfcl.Count; ++i)
            {
                SPWorkflow wf = wfcl[i];
                WBXmlManager wbtb = new WBXmlManager();
                // The instance ID's Guid string serves as the file name inside the workflows
                // folder.
                if (wbtb.Load(wf.InstanceId.ToString()))
                {
                    Add(wbtb);
                }
            }
        }

        public WBXmlManager this[int i]
        {
            get
            {
                return wbXmlManagerList[i];
            }
        }

        public void Add(WBXmlManager wbXmlManager)
        {
            wbXmlManagerList.Add(wbXmlManager);
            // Count is a public field kept in step only by Add; the indexer throws outside 0 to
            // Count-1.
            Count = wbXmlManagerList.Count;
        }


        public int Count;
    }
}
