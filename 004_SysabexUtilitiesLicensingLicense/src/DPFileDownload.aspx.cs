/*
 * Serves a product key as a downloadable file. Page_Load stores the "pkfor" query value, and
 * Render uses it after the page has rendered: it decodes the value, looks up that product's
 * licensing info, and streams the key with attachment headers. If anything fails, lblErrorMessage
 * is rendered instead, showing either a localized licensing error with its code or a generic
 * download error. When the parameter is absent, Render outputs only the page.
 */
using System;
using System.Web.UI.WebControls;
using System.Text;
using System.Web;
using Sysabex.Utilities.Licensing.ClientLicensing;


namespace Sysabex.Utilities.Licensing.LicenseManagement
{
   public class DPFileDownload : Microsoft.SharePoint.WebPartPages.WebPartPage
   {
      protected Label lblErrorMessage;

      /// <summary>
      /// Carries the raw "pkfor" value from Page_Load to Render. It stays empty when the parameter
      /// is missing, which keeps Render from starting a download.
      /// </summary>
      protected string _pkFor = string.Empty;


      protected void Page_Load(object sender, EventArgs e)
      {
         try
         {
            // QueryString.Get gives null for an absent key, and IsNullOrEmpty in Render treats
            // that like an empty value. Any exception here is ignored.
            this._pkFor = this.Page.Request.QueryString.Get("pkfor");
         }
         catch
         {
         }
      } // End of Page_Load


      protected override void Render(System.Web.UI.HtmlTextWriter writer)
      {
         base.Render(writer);
         if (!string.IsNullOrEmpty(_pkFor))
         {
            try
            {
               _pkFor = HttpUtility.HtmlDecode(_pkFor);
               ProductLicensingInfo productLicensingInfo = ClientLicensingTool.GetProductLicensingInfo(_pkFor);
               // Spaces are stripped from the display name, so "My Product" gives
               // "MyProduct_PK.dpsec".
               string fileName = string.Format("{0}_PK.dpsec", DPLicenseManagement.GetProductDisplayName(productLicensingInfo.ProductName).Replace(" ", string.Empty));
               // Encoding.Unicode is UTF-16 little-endian at two bytes per character, so a
               // 25-character key gives 50 bytes, and that byte count is what Content-Length
               // receives.
               byte[] pk = Encoding.Unicode.GetBytes(productLicensingInfo.GetProductKey());
               // Response.Clear drops output still held in the buffer before the key bytes and
               // headers are written.
               Response.Clear();
               Response.AppendHeader("content-type", "text/plain");
               Response.AppendHeader("content-disposition", string.Format("attachment; filename={0}", fileName));
               Response.AppendHeader("Content-Length", pk.Length.ToString());
               Response.ContentEncoding = Encoding.GetEncoding("UTF-8");
               Response.OutputStream.Write(pk, 0, pk.Length);
               Response.Flush();
            }
            catch (ClientLicensingException ce)
            {
               // Licensing failures show the localized text for their numeric code, or an empty
               // label if getErrorCodeText could not build it.
               this.lblErrorMessage.Text = getErrorCodeText(ce.ErrorCode);
               this.lblErrorMessage.RenderControl(writer);
            }
            catch (Exception)
            {
               // Any other failure, such as an unknown product or a missing display name, falls
               // back to one generic message.
               this.lblErrorMessage.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseManagement", "dplicenesemanagement_downloadpkerror").ToString();
               this.lblErrorMessage.RenderControl(writer);
            }
         }
      } // End of Render


      /// <summary>
      /// Builds "&lt;message&gt;   &lt;label&gt;: &lt;code&gt;"; code 5, for example, looks up
      /// resource "licensingerror_5". A missing resource yields null, ToString then throws, and the
      /// catch leaves the result as an empty string.
      /// </summary>
      private string getErrorCodeText(int errorCode)
      {
         string errorCodeText = string.Empty;

         try
         {
            string errorCodeResourceID = string.Format("licensingerror_{0}", errorCode.ToString());
            string errorCodeLabel = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "licensingerror_errorcode").ToString();
            errorCodeText = string.Format("{0}   {1}: {2}", HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", errorCodeResourceID).ToString(),
                                                                errorCodeLabel,
                                                                errorCode.ToString());
         }
         catch
         {
         }

         return errorCodeText;
      } // End of getErrorCodeText
   } // End of Class
}
