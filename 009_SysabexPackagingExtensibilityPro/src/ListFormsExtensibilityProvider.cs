/*
 * Moves a list's form pages and their web parts between a SharePoint site and a provisioning
 * template. Extract walks every list already in the template. For each form it records the folder,
 * file name and type, along with the list's default form URLs. It copies the form page through a
 * SharePoint connector into the template's file connector and saves each web part's XML as a
 * separate .webpart file. The result is serialized into this provider's handler configuration.
 * Provision reads that configuration back, uploads each form page into the list's root folder,
 * replaces its web parts from the saved files after token parsing, and resets the default form
 * URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sysabex.Packaging.Common;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Diagnostics;
using OfficeDevPnP.Core.Entities;
using OfficeDevPnP.Core.Framework.Provisioning.Connectors;
using OfficeDevPnP.Core.Framework.Provisioning.Extensibility;
using OfficeDevPnP.Core.Framework.Provisioning.Model;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers.TokenDefinitions;
using OfficeDevPnP.Core.Utilities;
using Form = Sysabex.Packaging.Common.Form;
using List = Sysabex.Packaging.Common.List;
using WebPart = Sysabex.Packaging.Common.WebPart;
using XmlUtility = Sysabex.Packaging.Common.XmlUtility;
using UrlUtility = OfficeDevPnP.Core.Utilities.UrlUtility;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public partial class ListFormsExtensibilityProvider : IProvisioningExtensibilityHandler, IProvisioningExtensibilityTokenProvider
    {
        /// <summary>
        /// Suffix for the per-web-part XML files written by SaveWebPartContent; Provision loads
        /// those files back through ContentsReferenceFile.
        /// </summary>
        public const string WebPartFile_Extension = ".webpart";

        #region IProvisioningExtensibilityProvider
        /// <summary>
        /// Contributes only a site URL token for the context web, so web part XML containing that
        /// token can be resolved by the token parser in Provision.
        /// </summary>
        public IEnumerable<TokenDefinition> GetTokens(ClientContext ctx, ProvisioningTemplate template, string configurationData)
        {
            var tokens = new List<TokenDefinition>();
            tokens.Add(new SiteUrlToken(ctx.Web));
            return tokens;
        }

        public void Provision(ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateApplyingInformation applyingInformation, TokenParser tokenParser, PnPMonitoredScope scope, string configurationData)
        {
            scope.LogDebug("List forms provision");

            // configurationData is expected to be the XML that Extract produced; its List entries
            // drive everything below.
            var model = XmlUtility.DeserializeXml<ListFormsProviderConfig>(configurationData);

            // Loaded once and used to turn the stored web-relative default form URLs back into
            // server-relative ones.
            string siteUrl = ctx.Web.EnsureProperty(web => web.ServerRelativeUrl);

            foreach (var list in model.List)
            {
                // A failure on one list is logged and the loop moves on to the next list, so a
                // partly provisioned list keeps whatever was committed before the error.
                try
                {
                    scope.LogDebug("List forms provision: {0}", list.ListTitle);
                    var listTitle = list.ListTitle;

                    var contextList = ctx.Web.GetListByTitle(listTitle);
                    contextList.EnsureProperty(x => x.RootFolder);

                    foreach (var listForm in list.Forms)
                    {
                        // The same folder-plus-file path is both the key used to read the page
                        // from the template connector and the URL it is uploaded under.
                        string newFormServerRelativeUrl = UrlUtility.Combine(listForm.Folder, listForm.Src);
                        // The same file name placed under the list's root folder; this is the page
                        // whose existing web parts are cleared before new ones are added.
                        string serverRelativeUrlCustomizedWebPart = UrlUtility.Combine(contextList.RootFolder.ServerRelativeUrl, listForm.Src);

                        // Retrieve the new file as a stream
                        Stream fileContent = template.Connector.GetFileStream(newFormServerRelativeUrl);
                        // Add the file to the root folder.

                        contextList.RootFolder.Files.Add(new FileCreationInformation { Url = newFormServerRelativeUrl, ContentStream = fileContent, Overwrite = true });
                        // Commits the upload before the web part calls below, which work on the
                        // page by its URL.
                        ctx.ExecuteQuery();

                        //处理所有自定义的webpart
                        ctx.Web.DeleteAllWebParts(serverRelativeUrlCustomizedWebPart);

                        // Web parts are added in configuration order, each with the zone and index
                        // that Extract recorded.
                        foreach (var listFormWebPart in listForm.WebParts)
                        {
                            string webPartContent = template.Connector.GetFile(listFormWebPart.ContentsReferenceFile);
                            // Tokens in the saved XML are resolved against the target site,
                            // including the site URL token from GetTokens.
                            webPartContent = tokenParser.ParseString(webPartContent);

                            var webPartEntity = new WebPartEntity
                            {
                                WebPartTitle = listFormWebPart.Title,
                                WebPartXml = webPartContent,
                                WebPartIndex = (int)listFormWebPart.Order,
                                WebPartZone = listFormWebPart.Zone
                            };

                            ctx.Web.AddWebPartToWebPartPage(webPartEntity, newFormServerRelativeUrl);
                        }
                    }

                    // The stored values are relative to the web, so each is prefixed with the
                    // web's server-relative URL loaded above.
                    contextList.DefaultDisplayFormUrl = UrlUtility.Combine(siteUrl, list.DefaultDisplayFormUrl);
                    contextList.DefaultEditFormUrl = UrlUtility.Combine(siteUrl, list.DefaultEditFormUrl);
                    contextList.DefaultNewFormUrl = UrlUtility.Combine(siteUrl, list.DefaultNewFormUrl);

                    // Sends the three default form URL assignments in one request.
                    ctx.ExecuteQuery();
                }
                catch (Exception ex)
                {
                    scope.LogError(ex, "ListFormsExtensibilityProvider error for list {0}", list.ListTitle);
                }

            }
        }

        /// <summary>
        /// Builds one List entry per list already present in template.Lists. Forms, default URLs
        /// and web parts are read live from the site.
        /// </summary>
        public ProvisioningTemplate Extract(ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateCreationInformation creationInformation, PnPMonitoredScope scope, string configurationData)
        {
            scope.LogDebug("Retrieving list forms");
            string assemblyName = typeof(ListFormsExtensibilityProvider).FullName;

            // First throws if the creation information has no handler entry of this provider's
            // type.
            var extensibilityHandler = creationInformation.ExtensibilityHandlers.First(x => x.Type.Equals(assemblyName, System.StringComparison.OrdinalIgnoreCase));

            // Reads form pages from the site at ctx.Url for DownloadListForm.
            SharePointConnector reader = new SharePointConnector(ctx, ctx.Url, "dummy");
            var model = new ListFormsProviderConfig();
            model.List = new List<List>();
            



            foreach (var listInstance in template.Lists)
            {
                var list = new List();
                list.ListTitle = listInstance.Title;

                var contextList = ctx.Web.Lists.GetByTitle(listInstance.Title);
                ctx.Load(ctx.Web, w => w.ServerRelativeUrl);
                // The forms and the three default form URLs are loaded together with the web URL
                // in a single retried round trip per list.
                ctx.Load(contextList, l => l.Forms, l => l.DefaultDisplayFormUrl, l => l.DefaultNewFormUrl, l => l.DefaultEditFormUrl);
                ctx.ExecuteQueryRetry();

                list.DefaultDisplayFormUrl = ctx.Web.GetRelativeUrl(contextList.DefaultDisplayFormUrl);
                list.DefaultNewFormUrl = ctx.Web.GetRelativeUrl(contextList.DefaultNewFormUrl);
                list.DefaultEditFormUrl = ctx.Web.GetRelativeUrl(contextList.DefaultEditFormUrl);
                list.Forms = new FormCollection();

                foreach (var listForm in contextList.Forms)
                {
                    // Each form is recorded, copied as a file and then has its web parts saved;
                    // ExtractWebParts relies on the Folder set by CreateFormModel to place the
                    // .webpart files.
                    Form form = CreateFormModel(ctx.Web, listForm);
                    list.Forms.Add(form);
                    DownloadListForm(reader, creationInformation.FileConnector, form, scope);
                    ExtractWebParts(ctx.Web, creationInformation.FileConnector, form, listForm.ServerRelativeUrl);
                }

                model.List.Add(list);
            }

            string configuration = XmlUtility.SerializeObject(model);

            Type myType = typeof(ListFormsExtensibilityProvider);

            // The whole configuration is stored as one handler entry whose Type and Assembly name
            // this class; Provision later receives it as configurationData.
            template.ExtensibilityHandlers.Add(new ExtensibilityHandler()
            {
                Type = myType.FullName,
                Assembly = myType.Assembly.FullName,
                Enabled = true,
                Configuration = configuration
            });


            return template;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Splits the form's web-relative URL at its last slash. For "/Lists/Tasks/DispForm.aspx"
        /// that slash is at index 12, so Src is "DispForm.aspx" and Folder is characters 1 to 12,
        /// "Lists/Tasks/", which drops the leading slash and keeps the trailing one. FormType is
        /// mapped to PageType by name, so Enum.Parse throws for a form type with no PageType member
        /// of that name.
        /// </summary>
        private Form CreateFormModel(Web web, Microsoft.SharePoint.Client.Form form)
        {
            string serverRelativeUrl = web.GetRelativeUrl(form.ServerRelativeUrl);
            int index = serverRelativeUrl.LastIndexOf(@"/");
            return new Form()
            {
                Src = serverRelativeUrl.Substring(index + 1),
                Folder = serverRelativeUrl.Substring(1, index),
                Type = (PageType)Enum.Parse(typeof(PageType), form.FormType.ToString()),
            };
        }

        /// <summary>
        /// GetLocalPath yields e.g. "Lists/Tasks//DispForm.aspx" from Folder "Lists/Tasks/".
        /// Splitting on both separators with empty entries removed and rejoining with Path.Combine
        /// gives a platform path without the doubled slash.
        /// </summary>
        private void DownloadListForm(SharePointConnector reader, FileConnectorBase writer, Form listForm, PnPMonitoredScope scope)
        {
            string fileUrl = GetLocalPath(listForm);
            var folders = fileUrl.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            DownloadFile(reader, writer, Path.Combine(folders), scope);

        }
        private string SaveWebPartContent(FileConnectorBase writer, string folder, string content)
        {
            string fileName = Guid.NewGuid().ToString() + ListFormsExtensibilityProvider.WebPartFile_Extension;
            // The random GUID name keeps web parts of one page from overwriting each other's
            // files. Leading separators are trimmed so the path stays relative inside the
            // connector.
            string fileUrl = UrlUtility.Combine(folder, fileName).TrimStart(new char[] { '/', '\\' });
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
            {
                writer.SaveFileStream(fileUrl, stream);
            }
            // The returned relative path becomes ContentsReferenceFile, which Provision passes to
            // the template connector.
            return fileUrl;
        }

        private void DownloadFile(SharePointConnector reader, FileConnectorBase writer, string fileUrl, PnPMonitoredScope scope)
        {
            // The same trimmed path is used both to read from the site and to write into the
            // template, so the local layout mirrors the site folders.
            fileUrl = fileUrl.TrimStart(new char[] { '/', '\\' });
            scope.LogDebug("Downloading file: {0}", fileUrl);
            // Download the file
            using (var fileContents = reader.GetFileStream(fileUrl, string.Empty))
            {
                // When the reader returns no stream, the file is skipped with no further logging.
                if (fileContents != null)
                {
                    writer.SaveFileStream(fileUrl, fileContents);
                }
            }
        }

        private string GetLocalPath(Form file)
        {
            return (file.Folder + "/" + file.Src).TrimStart(new char[] { '/' });
        }

        private void ExtractWebParts(Web web, FileConnectorBase writer, Form listForm, string serverRelativeUrl)
        {
            // serverRelativeUrl is the live form page URL, while the .webpart files go under the
            // form's web-relative folder.
            var webParts = web.GetWebPartsNoCheckVersion(serverRelativeUrl).ToList();
            foreach (var webpart in webParts)
            {
                string webPartXml = web.GetWebPartXml(webpart.Id, serverRelativeUrl);
                webPartXml = TokenizeWebPartXml(web, webPartXml);
                // The recorded ZoneIndex and ZoneId are what Provision later uses as WebPartIndex
                // and WebPartZone.
                listForm.WebParts.Add(new WebPart
                {
                    Title = webpart.WebPart.Title,
                    ContentsReferenceFile = SaveWebPartContent(writer, listForm.Folder, webPartXml),
                    Order = (uint)webpart.WebPart.ZoneIndex,
                    Zone = webpart.ZoneId
                });

            }
        }

        #endregion
    }
}
