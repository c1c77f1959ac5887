/*
 * Adjusts the attachment rows of a list form to the current user's column rights. Render acts only
 * on the "AttachmentRows" template, when it has child controls and the feature is active. It
 * resolves the content type id, builds a ContentTypeManager, loads its configuration and then,
 * with elevated privileges, either hides the whole attachment block or strips deletion links from
 * its markup. Every path ends in a single base.Render call, so changes to child controls take
 * effect in that same render. IsSCPInstalled caches a licensing lookup in the application cache
 * under a key that DPInitContentType also uses.
 */
using System;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.Common;
using Sysabex.Utilities.Licensing.ClientLicensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Sysabex.SharePointColumnProtectorPro.WebControls
{
    public class DPFormComponent : FormComponent
    {
        /// <summary>
        /// Same literal key as in DPInitContentType, so both components read and write one cache
        /// entry.
        /// </summary>
        private const string IsSCPInstalledCacheKey = "IsSCPInstalledCacheKey";
        private Cache currentCache;
        private static SCPLogger logger = new SCPLogger("DPFormComponent");

        /// <summary>
        /// Lazily captures the ASP.NET application cache, which all requests share, not only the
        /// current one.
        /// </summary>
        public Cache CurrentCache
        {
            get
            {
                if (this.currentCache == null)
                {
                    this.currentCache = HttpContext.Current.Cache;
                }
                return this.currentCache;
            }
        }

        /// <summary>
        /// The first call queries licensing and stores the result with no expiry; later calls cast
        /// the cached bool. A licensing exception is swallowed and cached as false, so the failure
        /// is remembered until the entry is evicted.
        /// </summary>
        private bool IsSCPInstalled
        {
            get
            {
                if (this.CurrentCache[IsSCPInstalledCacheKey] == null)
                {
                    bool bRtn = false;
                    try
                    {
                        bRtn = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro").Installed;
                    }
                    catch
                    {
                    }
                    this.CurrentCache.Insert(IsSCPInstalledCacheKey, bRtn);
                    return bRtn;
                }
                else
                {
                    return (bool)this.CurrentCache[IsSCPInstalledCacheKey];
                }
            } 
        }

        protected override void Render(HtmlTextWriter output)
        {
            if (this.TemplateName == "AttachmentRows" && this.HasControls() && FeatureHelper.ScpFeatureActivated(SPContext.Current))
            {
                string contentTypeId;
                // A ContentTypeID query value wins; otherwise the item's own content type is used,
                // and when the item has none, the list's first content type.
                if (this.Page.Request.QueryString["ContentTypeID"] == null)
                {
                    if (this.ListItem.ContentType == null)
                    {
                        contentTypeId = this.List.ContentTypes[0].Id.ToString();
                    }
                    else
                    {
                        contentTypeId = this.ListItem.ContentType.Id.ToString();
                    }
                }
                else
                {
                    contentTypeId = this.Page.Request.QueryString["ContentTypeID"];
                }
                ContentTypeManager ctManager = new ContentTypeManager(this.Web, this.ListId, contentTypeId);

                // When protection does not apply, the reason is logged and the form renders
                // unchanged; an unavailable content type alone renders without any log entry,
                // because neither log check covers it.
                if (ctManager.Enabled == false || ctManager.Exists == false || ctManager.ContentTypeAvailable == false || Trial.Expired())
                {
                    if (Trial.Expired())
                    {
                        logger.High("SCP 2007 license is expired.");
                    }
                    if (ctManager.Enabled == false || ctManager.Exists == false)
                    {
                        logger.High("SCP configuration file does not exists for current list.");
                    }
                    base.Render(output);
                    return;
                }

                // A second check on the content type the manager resolved; if it is unavailable,
                // the form renders unchanged.
                if (ctManager.ContentType.Available == false)
                {
                    base.Render(output);
                    return;
                }

                // Anonymous users lose the whole attachment block, Controls[0], before it renders.
                if (!HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    this.Controls[0].Visible = false;                     
                    base.Render(output);                    
                    return;
                }
                // The configuration must be loaded before Display and Edit are queried below.
                ctManager.LoadConfiguration();

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {                        
                        SPField attachmentField = null;
                        // The Attachments field is looked up three ways in turn: by Id, then by
                        // Title, then by the literal name. If all three fail, the outer catch logs
                        // the error and rendering goes on unchanged.
                        try
                        {
                            attachmentField = this.ListItem.Fields[ListItem.Fields.GetFieldByInternalName("Attachments").Id];    
                        }
                        catch (Exception)
                        {
                            try
                            {
                                attachmentField = this.ListItem.Fields[ListItem.Fields.GetFieldByInternalName("Attachments").Title];
                            }
                            catch (Exception)
                            {
                                attachmentField = this.ListItem.Fields["Attachments"];
                            }
                        }
                        
                        bool hide = false;
                        // With neither a display nor an edit right, the whole block is hidden, and
                        // hide also skips the link stripping below.
                        if (ctManager.Display(attachmentField, this.Web.CurrentUser) == false && ctManager.Edit(attachmentField, this.Web.CurrentUser) == false)
                        {                            
                            this.Controls[0].Visible = false;
                            hide = true;
                        }

                        //Write Code to hide the deletion link
                        if (hide == false && ctManager.Edit(attachmentField, this.Web.CurrentUser) == false && ctManager.Display(attachmentField, this.Web.CurrentUser) == true)
                        {
                            // Display-only users keep the attachment list but lose its removal
                            // links. The literal is reached through a fixed path of child indexes
                            // in the attachment template, so a different layout makes the cast or
                            // the indexing throw, and the outer catch logs that.
                            string originalValue = ((Literal)this.Controls[0].Controls[3].Controls[0].Controls[1]).Text;
                            MatchCollection matches = Regex.Matches(originalValue, "RemoveAttachmentFromServer", RegexOptions.CultureInvariant);                                                        
                            if (matches.Count > 0)
                            {
                                // Each occurrence of RemoveAttachmentFromServer causes one removal
                                // of the first remaining span from "<IMG" through the next "</a>";
                                // with two occurrences, the first two such spans are cut.
                                foreach (Match m in matches)
                                {                                    
                                    int istart = originalValue.IndexOf("<IMG", StringComparison.InvariantCultureIgnoreCase);                                    
                                    if (istart > -1)
                                    {
                                        // iend is counted from istart, so the removed length is
                                        // iend plus 4; for istart 10 and iend 20, 24 characters
                                        // starting at index 10 are removed, ending just after
                                        // "</a>".
                                        int iend = originalValue.Substring(istart).IndexOf("</a>", StringComparison.InvariantCultureIgnoreCase);
                                        if (iend > -1)
                                        {
                                            int length = iend + "</a>".Length;
                                            originalValue = originalValue.Remove(istart, length);
                                        }
                                    } 
                                }
                                ((Literal)this.Controls[0].Controls[3].Controls[0].Controls[1]).Text = originalValue;   
                            } 
                        }
                    }
                    catch (Exception exp)
                    {
                        // Any failure inside the elevated block is logged, and the form still
                        // renders through the final base.Render.
                        logger.High("Could not hide all attachments.",exp);
                    }
                });
            }
            base.Render(output);
        }
    }
}
