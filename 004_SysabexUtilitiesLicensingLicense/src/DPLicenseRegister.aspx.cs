/*
 * Lets a user sign in to a remote license web service, choose one of their orders, and activate or
 * update the license of the product named by the "pid" query value. OnLoad loads the product's
 * licensing info and wires the handlers on every request. A login postback calls GetOrders, stores
 * the protected password in a hidden field and fills the order list. A later Register or Update
 * postback recovers that password, calls the service and applies the returned license attributes
 * with SetLicenseKey before refreshing CAL management. Service exceptions and Error nodes in the
 * returned XML are shown in labels instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Sysabex.Utilities.Licensing.ClientLicensing;
using System.ServiceModel;
using Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation;
using System.Web;
namespace Sysabex.Utilities.Licensing.LicenseManagement
{
    public class DPLicenseRegister : WebPartPage
    {
        public int MaxToRemove;
        /// <summary>
        /// Rebuilt from the "pid" value in every OnLoad, so each postback handler works on
        /// licensing info read during that same request.
        /// </summary>
        ProductLicensingInfo licensingInfo;       

        protected TextBox tbxLogin;
        protected TextBox tbxPassword;
        protected Button btnLogin;
        protected Label lblLoginError;
        protected HtmlGenericControl divLogin;
        /// <summary>
        /// Holds the login password between the login postback and the later Register or Update
        /// postback, in MachineKey-protected Base64 form rather than as typed.
        /// </summary>
        protected HiddenField hdnPswd;
        protected Literal litProducts;
        protected Literal litProductName;
        protected LinkButton lnkUpdate;
        protected LinkButton lnkRegister;
        protected HtmlGenericControl divMethod;
        protected HtmlGenericControl divRegister;
        protected Label lblError;
        protected Label lblConfirm;
        protected ListBox listLicense;
        protected TextBox tbxLicenseName;
        protected Button btnRegister;
        protected HtmlGenericControl divNoLicenses;
        protected HtmlGenericControl divLicenses;
        protected HyperLink hprBack;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            string productId = Page.Request["pid"];
            licensingInfo = ClientLicensingTool.GetProductLicensingInfo(productId);
            litProductName.Text = DPLicenseManagement.GetProductDisplayName(licensingInfo.ProductName);
            btnLogin.Click += new EventHandler(btnLogin_Click);
            lnkUpdate.Click += new EventHandler(lnkUpdate_Click);
            // Register is a client-side switch: it hides the method choice, shows the register
            // panel and returns false, so no postback happens. Only Update posts back.
            lnkRegister.OnClientClick = "javascript:document.getElementById('" + divMethod.ClientID + "').style.display='none';document.getElementById('" + divRegister.ClientID + "').style.display='inline';return false;";
            btnRegister.Click += new EventHandler(btnRegister_Click);
            // If the user cancels the confirm dialog, the script returns false and the click never
            // posts back, so btnRegister_Click does not run.
            btnRegister.OnClientClick = "if(confirm('" + HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenseregister_buttonregisterconfirm").ToString() + "')==false)return false;";
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            this.Register(false);
        }

        private void lnkUpdate_Click(object sender, EventArgs e)
        {
            this.Register(true);
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            string value = string.Empty;
            // getService builds a new client on each call; no client is kept between requests.
            DPLicenseActivationSoapClient service = this.getService();                   
            try
            {
                value = service.GetOrders(tbxLogin.Text,tbxPassword.Text, licensingInfo.ProductName);
            }
            catch(UnauthorizedAccessException)
            {
                // An authorization failure shows only the resource text. Any other exception also
                // appends its HTML-encoded message.
                lblLoginError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_una").ToString();
                return;
            }
            catch (Exception ex)
            {
                lblLoginError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_connectionerror").ToString() + ": " + SPEncode.HtmlEncode(ex.Message);
                return;
            }
            XmlDocument resultDocument = new XmlDocument();
            // With no resolver, the parser does not fetch external resources that the service's
            // XML refers to.
            resultDocument.XmlResolver = null;
            resultDocument.LoadXml(value);
            // The service reports failures inside a successful reply as a DPLicenseResult/Error
            // element. Its text is shown and the page stays on the login step.
            XmlNode errorNode = resultDocument.SelectSingleNode("/DPLicenseResult/Error");
            if (errorNode != null)
            {
                lblLoginError.Text = errorNode.InnerText;
                return;
            }
            // Stored only after the service accepted the credentials, so Register can reuse them
            // on a later postback.
            hdnPswd.Value = protectPassword(tbxPassword.Text);
            bool isLicense = this.fillLicensesList(value);
            divLogin.Visible = false;
            // With a valid license, both Update and Register are offered, and the register panel
            // starts hidden until the Register link reveals it. Without one, only the register
            // panel is shown.
            if (licensingInfo.ValidLicense)
            {
                divMethod.Visible = true;
                divRegister.Visible = true;
                divRegister.Style.Add("display", "none");
            }
            else
            {
                divMethod.Visible = false;
                divRegister.Visible = true;
            }
            // An account with no License nodes sees the no-licenses message in place of the list.
            if (!isLicense)
            {
                divLicenses.Visible = false;
                divNoLicenses.Visible = true;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        private DPLicenseActivationSoapClient getService()
        {
            string serviceUrl = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_url").ToString();
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            // Transport mode makes the binding use HTTPS, so the address from the resource must be
            // an https URL.
            basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);
            DPLicenseActivationSoapClient service = new DPLicenseActivationSoapClient(basicHttpBinding, endpointAddress);
            return service;
        }

        private void Register(bool update)
        {
            string value = string.Empty;
            DPLicenseActivationSoapClient service = this.getService();  
            try
            {
                // Runs inside the try, so a hidden value that MachineKey cannot unprotect is
                // reported through the connection-error message like a service failure.
                string password = unprotectPassword(hdnPswd.Value);
                // Update reuses the order id already held in licensingInfo.BuyID. Register sends
                // the order picked in the list together with the typed license name.
                if (update)
                    value = service.Update(tbxLogin.Text, password, licensingInfo.ProductName, licensingInfo.GetProductKey(), licensingInfo.BuyID);
                else
                    value = service.Register(tbxLogin.Text, password, licensingInfo.ProductName, licensingInfo.GetProductKey(), int.Parse(listLicense.SelectedItem.Value), tbxLicenseName.Text);
            }
            catch (UnauthorizedAccessException ex)
            {
                lblError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_una").ToString() + ": " + SPEncode.HtmlEncode(ex.Message);
                return;
            }
            catch (Exception ex)
            {
                lblError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_connectionerror").ToString() + ": " + SPEncode.HtmlEncode(ex.Message);
                return;
            }
            XmlDocument resultDocument = new XmlDocument();
            resultDocument.XmlResolver = null;
            resultDocument.LoadXml(value);
            XmlNode errorNode = resultDocument.SelectSingleNode("/DPLicenseResult/Error");
            if (errorNode != null)
            {
                lblError.Text = errorNode.InnerText;
                return;
            }
            // The license key to apply is the inner text of LicenseAttributes in the success
            // reply.
            value = resultDocument.SelectSingleNode("/DPLicenseResult/LicenseAttributes").InnerText;
            // A false result skips the confirmation and falls through to the updating or
            // activating error message at the end.
            if (licensingInfo.SetLicenseKey(value, true))
            {
                if(update)
                {
                    lblConfirm.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_licenseupdated").ToString();
                    divMethod.Visible = false;
                }
                else
                {
                    lblConfirm.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_licenseactivated").ToString();
                    divMethod.Visible = false;
                    divRegister.Visible = false;                    
                }
                hprBack.Visible = true;
                // Reads the licensing info again by product name and uses that instance for the
                // CAL updates after the key change.
                ProductLicensingInfo updatedLicensingInfo = ClientLicensingTool.GetProductLicensingInfo(licensingInfo.ProductName);
                updatedLicensingInfo.GetCalManagement().UpdateCalManagementAfterLicenseChange();
                // The user-list check runs between Block and Unblock. Its exceptions are
                // swallowed, so Unblock is reached whether or not the check fails.
                LicenseJobTimerControler.Block();
                try
                {
                    updatedLicensingInfo.GetCalManagement().VerifyUserListIsCorrect();
                }
                catch (Exception)
                {//ignore exception to give opportunity to write data
                }
                LicenseJobTimerControler.Unblock();
                return;
            }
            if (update)
                lblError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_licenseupdatingerror").ToString();
            else
                lblError.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_licenseactivatingerror").ToString();
        }

        private static string protectPassword(string password)
        {
            // Null becomes an empty string. The class's full name is the purpose string, so only
            // unprotectPassword with the same purpose can reverse it. Base64 makes the bytes fit a
            // hidden field.
            return Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(password ?? string.Empty), typeof(DPLicenseRegister).FullName));
        }

        private static string unprotectPassword(string value)
        {
            // Reverses protectPassword. MachineKey.Unprotect throws if the data was altered or was
            // protected under another purpose.
            return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(value), typeof(DPLicenseRegister).FullName));
        }

        private bool fillLicensesList(string value)
        {
            listLicense.Items.Clear();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(value);
            // No License nodes means no orders, and the caller shows the no-licenses panel.
            XmlNodeList nodeList = xmlDocument.SelectNodes("/DPLicenseResult/Licenses/License");
            if (nodeList.Count == 0)
                return false;
            ListItem newItem;
            foreach (XmlNode node in nodeList)
            {
                newItem = new ListItem();
                // For Title "Standard" and OrderId "42", the text is "Standard " followed by the
                // orderid resource formatted with "42", and the value is "42", which Register
                // later parses as the order id.
                newItem.Text = node.SelectSingleNode("./Title").InnerText+" "+string.Format(HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpliceneseregister_orderid").ToString(),node.SelectSingleNode("./OrderId").InnerText);
                newItem.Value = node.SelectSingleNode("./OrderId").InnerText;
                listLicense.Items.Add(newItem);
            }
            // Selecting the first item means Register finds a SelectedItem even if the user never
            // touches the list.
            listLicense.SelectedIndex = 0;
            return true;
        }
    }
}
