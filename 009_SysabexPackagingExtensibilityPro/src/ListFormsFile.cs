/*
 * Downloads a list's display, edit and new forms from SharePoint into a file connector and records
 * each as a Form model with its web parts. Extract first loads the web's server-relative URL and
 * the three form URLs in a single round trip. For each form it then builds the model, copies the
 * page file, saves each web part's XML as its own file, and finally stores the model in the
 * matching property. CreateFileModel needs the web URL from that first load to turn the form URL
 * into a web-relative folder and file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core;
using OfficeDevPnP.Core.Diagnostics;
using OfficeDevPnP.Core.Framework.Provisioning.Connectors;
using OfficeDevPnP.Core.Framework.Provisioning.Model;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers;
using OfficeDevPnP.Core.Utilities;
using Sysabex.Packaging.Common;
using Microsoft.SharePoint.Client.WebParts;
using System.Linq.Expressions;
using Form = Sysabex.Packaging.Common.Form;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public class ListFormsFile
    {
        /// <summary>
        /// Added to each GUID-based file name under which a web part's XML is saved.
        /// </summary>
        public const string WebPartFile_Extension = ".webpart";

        public Form DisplayForm { get; set; }

        public Form EditForm { get; set; }

        public Form NewForm { get; set; }

        /// <summary>
        /// Fills DisplayForm, EditForm and NewForm in that order; a property is set only after its
        /// page and web parts have been written.
        /// </summary>
        public void Extract(ClientContext ctx, SharePointConnector reader, FileConnectorBase writer, ListInstance listInstance, PnPMonitoredScope scope)
        {
            string listTitle = listInstance.Title;

            var web = ctx.Web;
            var list = ctx.Web.Lists.GetByTitle(listTitle);

            // The web URL has to be loaded here because CreateFileModel calls GetRelativeUrl,
            // which reads web.ServerRelativeUrl.
            ctx.Load(web, w => w.ServerRelativeUrl);
            ctx.Load(list, 
                l => l.DefaultDisplayFormUrl, 
                l => l.DefaultNewFormUrl, 
                l => l.DefaultEditFormUrl);
            ctx.ExecuteQueryRetry();


            // ExtractWebParts gets the full server-relative form URL, while the model holds the
            // web-relative parts.
            Form dispForm = CreateFileModel(ctx.Web, list.DefaultDisplayFormUrl);
            DownloadListForm(reader, writer, dispForm, scope);
            ExtractWebParts(web, writer, dispForm, list.DefaultDisplayFormUrl);
            DisplayForm = dispForm;

            Form editForm = CreateFileModel(ctx.Web, list.DefaultEditFormUrl);
            DownloadListForm(reader, writer, editForm, scope);
            ExtractWebParts(web, writer, editForm, list.DefaultEditFormUrl);
            EditForm = editForm;

            Form newForm = CreateFileModel(ctx.Web, list.DefaultNewFormUrl);
            DownloadListForm(reader, writer, newForm, scope);
            ExtractWebParts(web, writer, newForm, list.DefaultNewFormUrl);
            NewForm = newForm;
        }

        /// <summary>
        /// Splits at the last slash. With web "/sites/a" and form
        /// "/sites/a/Lists/Tasks/DispForm.aspx", Src becomes "DispForm.aspx" and Folder becomes
        /// "/Lists/Tasks".
        /// </summary>
        private Form CreateFileModel(Microsoft.SharePoint.Client.Web web, string spfile)
        {
            spfile = web.GetRelativeUrl(spfile);
            var index = spfile.LastIndexOf("/");
            return new Form
            {
                Src = spfile.Substring(index + 1),
                Folder = spfile.Substring(0, index),
            };
        }

        private void DownloadListForm(SharePointConnector reader, FileConnectorBase writer, Form listForm, PnPMonitoredScope scope)
        {
            // Splitting on both slash kinds and rejoining with Path.Combine gives a path in the
            // local separator style, such as "Lists\Tasks\DispForm.aspx".
            var localPathElements = GetLocalPath(listForm).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            DownloadFile(reader, writer, Path.Combine(localPathElements), scope);
        }

        private string SaveWebPartContent(FileConnectorBase writer, string folder, string content)
        {
            // A new GUID is used on every call, so each web part gets its own file and repeated
            // extractions write different names.
            string filename = Guid.NewGuid() + WebPartFile_Extension;

            // Leading separators are trimmed so the path stays relative to the writer's root; the
            // web part file sits in the same folder as its form.
            var path = UrlUtility.Combine(folder, filename).TrimStart('/', '\\');
            using (var srcMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                writer.SaveFileStream(path, srcMemoryStream);
            }
            return path;
        }

        /// <summary>
        /// The same relative path is used to read from SharePoint and to write locally, so the
        /// folder layout is mirrored. If the reader returns no stream, nothing is written.
        /// </summary>
        private void DownloadFile(SharePointConnector reader, FileConnectorBase writer, string fileUrl, PnPMonitoredScope scope)
        {
            fileUrl = fileUrl.TrimStart('/', '\\');
            scope.LogDebug("Downloading file: {0}", fileUrl);
            using (var srcMemoryStream = reader.GetFileStream(fileUrl, String.Empty))
            {
                if (srcMemoryStream != null)
                {
                    writer.SaveFileStream(fileUrl, srcMemoryStream);
                }
            }
        }

        private string GetLocalPath(Form file)
        {
            // For Folder "/Lists/Tasks" and Src "DispForm.aspx" this returns
            // "Lists/Tasks/DispForm.aspx".
            return (file.Folder + "/" + file.Src).TrimStart('/');
        }

        private void ExtractWebParts(Microsoft.SharePoint.Client.Web web, FileConnectorBase writer, Form listForm, string serverRelativeUrl)
        {
            var webParts = web.GetWebParts(serverRelativeUrl).ToList();
            foreach (var webPart in webParts)
            {
                // The XML is fetched once for each web part, and the WebPart entry records its
                // saved file path and not the XML itself.
                var content = web.GetWebPartXml(webPart.Id, serverRelativeUrl);
                listForm.WebParts.Add(
                    new Sysabex.Packaging.Common.WebPart
                    {
                        Title = webPart.WebPart.Title,
                        ContentsReferenceFile = SaveWebPartContent(writer, listForm.Folder, content),
                        Order = (uint)webPart.WebPart.ZoneIndex,
                    });
            }
        }
    }
}
