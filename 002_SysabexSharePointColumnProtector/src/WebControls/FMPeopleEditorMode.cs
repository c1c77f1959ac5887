/*
 * Three people editor modes; only Edit is numbered explicitly, so Display is 1 and Deny is 2,
 * following declaration order.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Principal;
using System.DirectoryServices;
using System.Web.UI.HtmlControls;
using System.Security;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
  public enum FMPeopleEditorMode
  {
    Edit = 0,
    Display,
    Deny
  }
}
