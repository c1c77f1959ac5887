/*
 * Adds a list-administration entry to a SharePoint menu when the product is reported as installed.
 * The installed check asks the licensing tool once and stores the answer in the ASP.NET
 * application cache, so later requests read the cached flag. When the item is hosted inside a list
 * view web part, CreateChildControls sets the required permission, the text and the icon. It also
 * points the item's navigation at the product's admin page, passing the list name and the current
 * URL. If either check fails, the item hides itself or keeps its defaults.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Microsoft.SharePoint;
using System.Security.Principal;
using Sysabex.SharePointColumnProtectorPro.Business;
using System.Web;
using System.Web.Caching;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    public class AdminAction : MenuItemTemplate
    {
        private Cache _oCurrentCache;

        /// <summary>
        /// Takes the application cache from the current HTTP context on first read, so it needs a
        /// live request.
        /// </summary>
        public Cache CurrentCache
        {
            get
            {
                if (this._oCurrentCache == null)
                {
                    this._oCurrentCache = System.Web.HttpContext.Current.Cache;
                }
                return this._oCurrentCache;
            }
        }

        private const string ITEM_KEY_IS_INSTALLED = "IsSCPInstalledCacheKey";
        private bool IsSCPInstalled
        {
            get
            {
                // Only a missing entry triggers the licensing lookup. A cached false is returned
                // as it is, so the item stays hidden until the cache drops that entry.
                if (CurrentCache[ITEM_KEY_IS_INSTALLED] == null)
                {
                    bool actual = false;
                    try
                    {
                        var productInfo = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro");
                        actual = productInfo.Installed;
                    }
                    catch { }
                    this.CurrentCache.Insert(ITEM_KEY_IS_INSTALLED, actual);
                    return actual;
                }
                return (bool)(CurrentCache[ITEM_KEY_IS_INSTALLED]);
            }
        }

        protected override void CreateChildControls()
        {
            if (!IsSCPInstalled)
            {
                this.Visible = false;
                return;
            }

            // The item is configured only inside a list view web part; elsewhere it returns early
            // with its defaults.
            var aView = FindListView(this.Parent);
            if (aView == null) return;
            // With one permission and PermissionMode.Any, only users who hold ManageLists on the
            // current list see the item.
            this.Permissions = SPBasePermissions.ManageLists;
            this.PermissionContext = PermissionContext.CurrentList;
            this.PermissionMode = PermissionMode.Any;
            this.Text = Resources.Sysabex_SharepointColumnProtectorPro.AdminAction_Text;
            this.Description = Resources.Sysabex_SharepointColumnProtectorPro.AdminAction_Desc;
            this.ImageUrl = "_layouts/Sysabex.SharePointColumnProtectorPro/img/scp2007MenuAction.gif";

            SPWeb web = SPContext.Current.Web;

            // The current page's absolute URL goes in as Source, next to the list name taken from
            // the web part.
            string url = UrlHelper.GetAbsoluteUrl(this.Context, true);
            this.ClientOnClickNavigateUrl = UrlHelper.CreateQueryUrl(UrlHelper.GetServerRelativeUrl(web) + "_layouts/Sysabex.SharePointColumnProtectorPro/admin.aspx",
                                                        new KeyValuePair<string, string>("List", aView.ListName),
                                                        new KeyValuePair<string, string>("Source", url));
            base.CreateChildControls();
        }

        /// <summary>
        /// Walks up the Parent chain recursively and returns the control itself or its first
        /// ListViewWebPart ancestor, or null once it reaches a control with no parent.
        /// </summary>
        protected static ListViewWebPart FindListView(Control oParent)
        {
            if (oParent is ListViewWebPart)
            {
                return (ListViewWebPart)oParent;
            }
            else
            {
                if (oParent.Parent != null)
                {
                    return ((ListViewWebPart)FindListView(oParent.Parent));
                }
                else
                {
                    return null;
                }
            }

        }


    }
}
