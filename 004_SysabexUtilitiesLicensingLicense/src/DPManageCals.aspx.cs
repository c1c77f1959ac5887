/*
 * Lets an administrator pick users to drop from a product's CAL user list. OnLoad stops with an
 * exception while the license job is running or when the license is CAL free, and shows an error
 * panel when CAL management reports errors. Otherwise it fills the product name and usage counts,
 * lists current users on first load, and wires the three buttons only when removal is allowed.
 * btnRight_Click and btnLeft_Click move names between the two list boxes through fillTwoListBoxes.
 * btnRemoveUsers_Click removes the chosen names while the job is blocked, then redirects. licInfo
 * and MaxToRemove are rebuilt in OnLoad on every request, before any click handler runs.
 */
using Sysabex.Utilities.Licensing.ClientLicensing;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Sysabex.Utilities.Licensing.LicenseManagement
{
   public class DPManageCals : Microsoft.SharePoint.WebPartPages.WebPartPage
   {


      /// <summary>
      /// Cap on names in the removal list, reset on each request: 0 when removal is not allowed,
      /// otherwise the CAL manager's limit.
      /// </summary>
      public int MaxToRemove = 0;

      /// <summary>
      /// Loaded from the "pid" request value on every OnLoad; the click handlers and
      /// fillTwoListBoxes depend on it being set.
      /// </summary>
      private ProductLicensingInfo licInfo;

      protected ListBox listBoxCurrentUsers;
      protected ListBox listBoxUsersToRemove;
      protected Button btnRemoveUsers;
      protected Button btnLeft;
      protected Button btnRight;
      protected Label lblCantRemoveUsers;
      protected Literal litProductName;
      protected Literal litBottomText2;
      protected Literal litError;
      protected Literal litActualUsers;
      protected HtmlTableCell tdCalExceeded;
      protected HtmlTableCell tdCantRemoveUsers;
      protected PlaceHolder phError;
      protected PlaceHolder phMain;


      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);

         if (LicenseJobTimerControler.IsRunning())
         {
            throw new Exception("You can't use this page now. The license job is running. Try later.");
         }

         // Request["pid"] searches the query string, form, cookies and server variables, in that
         // order.
         string productID = Page.Request["pid"];

         licInfo = ClientLicensingTool.GetProductLicensingInfo(productID);

         // A CAL count of -1 marks a license without CALs.
         if (licInfo.LicenseAttributes.CALs == -1)
         {
            throw new Exception("This license is CAL free. You can't manage CALs.");
         }

         // On errors the main panel is hidden and one message is chosen in this order: a stale
         // user-list verification date, a blocked state, then a generic error. The early return
         // also skips handler wiring, so no button works on the error view.
         if (licInfo.GetCalManagement().Errors())
         {
            phMain.Visible = false;
            phError.Visible = true;
            litError.Visible = true;

            if (!licInfo.GetCalManagement().CheckLastUserListVerificationDate())
            {
               litError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpcalmanagement_errorjobtimer").ToString();
            }
            else if (licInfo.GetCalManagement().IsBlocked())
            {
               litError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpcalmanagement_errorblocked").ToString();
            }
            else
            {
               litError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpcalmanagement_error").ToString();
            }

            return;
         }

         litProductName.Text = licInfo.ProductName;
         int actualUsers = 0;
         int maximumUsers = 0;
         // CalExceeded returns the flag and fills both counts. The resource format takes {0} as
         // actual users and {1} as maximum, e.g. 12 and 10.
         bool calExceeded = licInfo.GetCalManagement().CalExceeded(out actualUsers, out maximumUsers);
         litActualUsers.Text = string.Format(HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpcalmanagement_bottomtext2").ToString(), actualUsers.ToString(), maximumUsers.ToString());
         if (calExceeded)
         {
            tdCalExceeded.Visible = true;
         }

         // Items are added only on the first request; on postbacks both list boxes keep their
         // contents, including names moved between them, through view state.
         if (!Page.IsPostBack)
         {
            foreach (String userName in licInfo.GetCalManagement().GetUsers())
            {
               listBoxCurrentUsers.Items.Add(userName);
            }
         }

         // Click handlers are attached only in the else branch. Postback events fire after Load,
         // so attaching them here is early enough, and when removal is not allowed the clicks go
         // unhandled.
         if (!licInfo.GetCalManagement().CanRemoveUsers())
         {
            tdCantRemoveUsers.Visible = true;
            listBoxCurrentUsers.Enabled = false;
            listBoxUsersToRemove.Enabled = false;
            btnLeft.Enabled = false;
            btnRight.Enabled = false;
            btnRemoveUsers.Enabled = false;
            this.MaxToRemove = 0;
         }
         else
         {
            MaxToRemove = licInfo.GetCalManagement().GetMaxUsersAllowedToRemove();
            btnLeft.Click += new EventHandler(btnLeft_Click);
            btnRight.Click += new EventHandler(btnRight_Click);
            btnRemoveUsers.Click += new EventHandler(btnRemoveUsers_Click);
         }
      } // End of OnLoad


      protected override void OnPreRender(EventArgs e)
      {
         base.OnPreRender(e);
      } // End of OnPreRender


      protected void btnRemoveUsers_Click(object sender, EventArgs e)
      {
         // Server-side check of the cap: with MaxToRemove 3 and four names listed, this throws
         // before anything changes.
         if (listBoxUsersToRemove.Items.Count > MaxToRemove)
         {
            throw new Exception("To much users to remove.");
         }

         List<string> usersToRemove = new List<string>();
         foreach (ListItem item in listBoxUsersToRemove.Items)
         {
            usersToRemove.Add(item.Value);
         }

         // The job is blocked during removal and unblocked in finally, so the block is lifted even
         // when removal throws. The caught exception is rethrown only after that.
         LicenseJobTimerControler.Block();

         Exception exception = null;

         try
         {
            licInfo.GetCalManagement().RemoveUsersFromUserList(usersToRemove);
         }
         catch (Exception ex)
         {
            exception = ex;
         }
         finally
         {
            LicenseJobTimerControler.Unblock();
         }

         if (exception != null)
         {
            throw exception;
         }

         // Reached only when removal succeeded.
         this.Page.Response.Redirect("DPLicenseManagement.aspx");
      }


      /// <summary>
      /// Existing removal names stay first and selected current users are appended; unselected ones
      /// stay on the left.
      /// </summary>
      protected void btnRight_Click(object sender, EventArgs e)
      {
         List<string> left = new List<string>();
         List<string> right = new List<string>();

         foreach (ListItem item in listBoxUsersToRemove.Items)
         {
            right.Add(item.Value);
         }

         foreach (ListItem item in listBoxCurrentUsers.Items)
         {
            if (item.Selected)
            {
               right.Add(item.Value);
            }
            else
            {
               left.Add(item.Value);
            }
         }

         fillTwoListBoxes(left, right);
      }


      private void fillTwoListBoxes(List<string> left, List<string> right)
      {
         listBoxCurrentUsers.Items.Clear();
         listBoxUsersToRemove.Items.Clear();
         foreach (string l in left)
         {
            listBoxCurrentUsers.Items.Add(l);
         }

         foreach (string r in right)
         {
            listBoxUsersToRemove.Items.Add(r);
         }

         // Uses a fresh limit from the CAL manager: with a limit of 2 and two names on the right,
         // the right button is disabled until one is moved back.
         if (listBoxUsersToRemove.Items.Count >= licInfo.GetCalManagement().GetMaxUsersAllowedToRemove())
         {
            // Disable Right Button
            btnRight.Enabled = false;
         }
         else
         {
            // Enable Right Button
            btnRight.Enabled = true;
         }
      }

      /// <summary>
      /// Mirror of btnRight_Click: selected names in the removal list go back to the current users,
      /// after the ones already there.
      /// </summary>
      protected void btnLeft_Click(object sender, EventArgs e)
      {
         List<string> left = new List<string>();
         List<string> right = new List<string>();

         foreach (ListItem item in listBoxCurrentUsers.Items)
         {
            left.Add(item.Value);
         }

         foreach (ListItem item in listBoxUsersToRemove.Items)
         {
            if (item.Selected)
            {
               left.Add(item.Value);
            }
            else
            {
               right.Add(item.Value);
            }
         }

         fillTwoListBoxes(left, right);
      }
   }
}
