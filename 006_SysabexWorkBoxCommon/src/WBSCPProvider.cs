using Microsoft.SharePoint;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Field permissions of a list item under WorkBox, for the column protector: the state XML of
    /// the item's WorkBox workflow decides which fields the current user may see and edit.
    /// </summary>
    public class WBSCPProvider
    {
        private readonly WorkBoxXMLParser parser = new WorkBoxXMLParser();
        private string stateXml;

        /// <summary>Loads the state of the item's first WorkBox workflow; false when it has none.</summary>
        public bool LoadPermissions(SPListItem item)
        {
            var managers = new WBXmlManagerList(item);
            if (managers.Count == 0)
            {
                return false;
            }

            stateXml = managers[0].xmlToParse;
            return true;
        }

        public bool IsListFieldDisplayAllowed(string internalName)
        {
            return parser.isListFieldDisplayAllowed(stateXml, internalName);
        }

        public bool IsListFieldEditAllowed(string internalName)
        {
            return parser.isListFieldEditAllowed(stateXml, internalName);
        }
    }
}
