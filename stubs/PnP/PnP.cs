// Stand-in for the PnP provisioning engine (OfficeDevPnP.Core) over the CSOM stand-in: the template
// model, the token parser, file connectors, the web and web-part extension methods the handlers call,
// and the engine's part in extracting and applying a template: it makes the template's lists, then
// calls each extensibility handler of the creation or applying information by its type name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint.Client.WebParts;
using OfficeDevPnP.Core.Diagnostics;
using OfficeDevPnP.Core.Entities;
using OfficeDevPnP.Core.Framework.Provisioning.Connectors;
using OfficeDevPnP.Core.Framework.Provisioning.Extensibility;
using OfficeDevPnP.Core.Framework.Provisioning.Model;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers.TokenDefinitions;

namespace OfficeDevPnP.Core.Diagnostics
{
    /// <summary>A scope of the engine's log: each line goes to standard error with its level.</summary>
    public class PnPMonitoredScope : IDisposable
    {
        public PnPMonitoredScope(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        private void Log(string level, Exception ex, string message, object[] args)
        {
            Console.Error.WriteLine("{0} [{1}] {2}{3}", level, Name, args.Length == 0 ? message : string.Format(message, args), ex == null ? string.Empty : ": " + ex.Message);
        }

        public void LogDebug(string message, params object[] args) { Log("Debug", null, message, args); }

        public void LogInfo(string message, params object[] args) { Log("Info", null, message, args); }

        public void LogWarning(string message, params object[] args) { Log("Warning", null, message, args); }

        public void LogWarning(Exception ex, string message, params object[] args) { Log("Warning", ex, message, args); }

        public void LogError(Exception ex, string message, params object[] args) { Log("Error", ex, message, args); }

        public void Dispose()
        {
        }
    }
}

namespace OfficeDevPnP.Core.Utilities
{
    public static class UrlUtility
    {
        /// <summary>The parts joined by single slashes.</summary>
        public static string Combine(params string[] parts)
        {
            var url = new StringBuilder();
            foreach (string part in parts.Where(p => !string.IsNullOrEmpty(p)))
            {
                url.Append(url.Length == 0 ? part.TrimEnd('/', '\\') : "/" + part.Trim('/', '\\'));
            }
            return url.ToString();
        }
    }
}

namespace OfficeDevPnP.Core.Entities
{
    public class WebPartEntity
    {
        public string WebPartTitle { get; set; }

        public string WebPartXml { get; set; }

        public int WebPartIndex { get; set; }

        public string WebPartZone { get; set; }
    }
}

namespace OfficeDevPnP.Core.Framework.Provisioning.Connectors
{
    public abstract class FileConnectorBase
    {
        public abstract Stream GetFileStream(string fileName);

        public abstract void SaveFileStream(string fileName, Stream stream);

        public string GetFile(string fileName)
        {
            using (Stream stream = GetFileStream(fileName))
            {
                return stream == null ? null : new StreamReader(stream).ReadToEnd();
            }
        }
    }

    /// <summary>Files under a folder of this machine (the connection string) and a container folder in it.</summary>
    public class FileSystemConnector : FileConnectorBase
    {
        private readonly string folder;

        public FileSystemConnector(string connectionString, string container)
        {
            folder = Path.Combine(connectionString, container ?? string.Empty);
        }

        private string PathOf(string fileName)
        {
            return Path.Combine(folder, Path.Combine(fileName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)));
        }

        public override Stream GetFileStream(string fileName)
        {
            string path = PathOf(fileName);
            return File.Exists(path) ? new MemoryStream(File.ReadAllBytes(path)) : null;
        }

        public override void SaveFileStream(string fileName, Stream stream)
        {
            string path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                stream.CopyTo(file);
            }
        }
    }

    /// <summary>Files of a web (the connection string is its URL), by web-relative URL.</summary>
    public class SharePointConnector : FileConnectorBase
    {
        private readonly Microsoft.SharePoint.Client.ClientRuntimeContext context;

        /// <summary>
        /// The connection string and container are ignored, so every file is resolved against the
        /// context's web by web-relative URL. The PnP connector uses them to choose the document
        /// library and folder.
        /// </summary>
        public SharePointConnector(Microsoft.SharePoint.Client.ClientRuntimeContext clientContext, string connectionString, string container)
        {
            context = clientContext;
        }

        private Microsoft.SharePoint.Client.File FileOf(string fileName)
        {
            var web = ((Microsoft.SharePoint.Client.ClientContext)context).Web;
            return web.GetFileByServerRelativeUrl(web.ServerRelativeUrl.TrimEnd('/') + "/" + fileName.Replace('\\', '/').TrimStart('/'));
        }

        /// <summary>
        /// The container argument is ignored here, unlike PnP, which reads from that folder of the
        /// library.
        /// </summary>
        public Stream GetFileStream(string fileName, string container)
        {
            byte[] content = FileOf(fileName).Content;
            return content == null ? null : new MemoryStream(content);
        }

        public override Stream GetFileStream(string fileName)
        {
            return GetFileStream(fileName, string.Empty);
        }

        public override void SaveFileStream(string fileName, Stream stream)
        {
            var content = new MemoryStream();
            stream.CopyTo(content);
            Microsoft.SharePoint.Client.File.Store(((Microsoft.SharePoint.Client.ClientContext)context).Web, FileOf(fileName).ServerRelativeUrl, content.ToArray());
        }
    }
}

namespace OfficeDevPnP.Core.Framework.Provisioning.Model
{
    public class DataRow
    {
        public DataRow(Dictionary<string, string> values)
        {
            Values = values;
        }

        public Dictionary<string, string> Values { get; private set; }
    }

    public class ListInstance
    {
        public ListInstance()
        {
            DataRows = new List<DataRow>();
        }

        public string Title { get; set; }

        public List<DataRow> DataRows { get; private set; }
    }

    public class ExtensibilityHandler
    {
        public string Type { get; set; }

        public string Assembly { get; set; }

        public bool Enabled { get; set; }

        public string Configuration { get; set; }
    }

    public class ProvisioningTemplate
    {
        public ProvisioningTemplate()
        {
            Lists = new List<ListInstance>();
            ExtensibilityHandlers = new List<ExtensibilityHandler>();
            Parameters = new Dictionary<string, string>();
        }

        public List<ListInstance> Lists { get; private set; }

        public List<ExtensibilityHandler> ExtensibilityHandlers { get; private set; }

        /// <summary>Values of the {parameter:Name} tokens.</summary>
        public Dictionary<string, string> Parameters { get; private set; }

        public FileConnectorBase Connector { get; set; }
    }
}

namespace OfficeDevPnP.Core.Framework.Provisioning.Extensibility
{
    public interface IProvisioningExtensibilityHandler
    {
        ProvisioningTemplate Extract(Microsoft.SharePoint.Client.ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateCreationInformation creationInformation, PnPMonitoredScope scope, string configurationData);

        void Provision(Microsoft.SharePoint.Client.ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateApplyingInformation applyingInformation, TokenParser tokenParser, PnPMonitoredScope scope, string configurationData);
    }

    public interface IProvisioningExtensibilityTokenProvider
    {
        IEnumerable<TokenDefinition> GetTokens(Microsoft.SharePoint.Client.ClientContext ctx, ProvisioningTemplate template, string configurationData);
    }
}

namespace OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers.TokenDefinitions
{
    /// <summary>A token of the template ({siteurl}, ...) and the value it stands for on a web.</summary>
    public abstract class TokenDefinition
    {
        private readonly string[] tokens;

        protected TokenDefinition(Microsoft.SharePoint.Client.Web web, params string[] token)
        {
            Web = web;
            tokens = token;
        }

        public Microsoft.SharePoint.Client.Web Web { get; set; }

        protected string CacheValue { get; set; }

        public string[] GetTokens()
        {
            return tokens;
        }

        public abstract string GetReplaceValue();
    }
}

namespace OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers
{
    public class ProvisioningTemplateCreationInformation
    {
        public ProvisioningTemplateCreationInformation(Microsoft.SharePoint.Client.Web web)
        {
            ExtensibilityHandlers = new List<ExtensibilityHandler>();
        }

        public FileConnectorBase FileConnector { get; set; }

        public List<ExtensibilityHandler> ExtensibilityHandlers { get; set; }
    }

    public class ProvisioningTemplateApplyingInformation
    {
    }

    /// <summary>Replaces the tokens it knows, and {parameter:Name}, case-insensitively.</summary>
    public class TokenParser
    {
        private readonly List<TokenDefinition> tokens;
        private readonly Dictionary<string, string> parameters;

        public TokenParser(IEnumerable<TokenDefinition> tokens, Dictionary<string, string> parameters)
        {
            this.tokens = tokens.ToList();
            this.parameters = parameters;
        }

        public string ParseString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            string output = Regex.Replace(input, @"\{parameter:([^}]+)\}", m => parameters.ContainsKey(m.Groups[1].Value) ? parameters[m.Groups[1].Value] : m.Value, RegexOptions.IgnoreCase);
            foreach (TokenDefinition token in tokens)
            {
                foreach (string name in token.GetTokens())
                {
                    output = Regex.Replace(output, Regex.Escape(name), _ => token.GetReplaceValue(), RegexOptions.IgnoreCase);
                }
            }
            return output;
        }
    }
}

namespace Microsoft.SharePoint.Client
{
    public static class ClientContextExtensions
    {
        /// <summary>
        /// Runs the query once and ignores retryCount and delay. The PnP extension instead retries
        /// throttled requests, waiting longer after each attempt.
        /// </summary>
        public static void ExecuteQueryRetry(this ClientRuntimeContext clientContext, int retryCount = 10, int delay = 500)
        {
            clientContext.ExecuteQuery();
        }
    }

    public static class ClientObjectExtensions
    {
        /// <summary>
        /// Only compiles and invokes the selector on the object. The PnP extension first loads the
        /// property from the server when it is not yet loaded.
        /// </summary>
        public static TResult EnsureProperty<T, TResult>(this T clientObject, Expression<Func<T, TResult>> propertySelector) where T : ClientObject
        {
            return propertySelector.Compile()(clientObject);
        }
    }

    public static class FieldExtensions
    {
        public static T GetFieldByInternalName<T>(this FieldCollection fields, string internalName) where T : Field
        {
            return fields.FirstOrDefault(f => f.InternalName == internalName) as T;
        }
    }

    public static class WebExtensions
    {
        public static List GetListByTitle(this Web web, string listTitle)
        {
            return web.Lists.FirstOrDefault(l => l.Title.Equals(listTitle, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<WebPartDefinition> GetWebParts(this Web web, string serverRelativePageUrl)
        {
            return web.GetFileByServerRelativeUrl(serverRelativePageUrl).GetLimitedWebPartManager(PersonalizationScope.Shared).WebParts;
        }

        /// <summary>The web part's XML as exported.</summary>
        public static string GetWebPartXml(this Web web, Guid id, string serverRelativeUrl)
        {
            WebPartDefinition part = web.GetWebParts(serverRelativeUrl).FirstOrDefault(p => p.Id == id);
            return part == null ? null : string.Concat(part.Element.Nodes().OfType<XElement>());
        }

        /// <summary>Takes every web part off the page, which from then on is the web's own file.</summary>
        public static void DeleteAllWebParts(this Web web, string serverRelativePageUrl)
        {
            File page = web.GetFileByServerRelativeUrl(serverRelativePageUrl);
            if (page.Element == null && page.Content != null)
            {
                File.Store(web, serverRelativePageUrl, page.Content);
            }
            if (page.Element != null)
            {
                page.Element.Elements("WebPart").Remove();
            }
        }

        public static void AddWebPartToWebPartPage(this Web web, WebPartEntity webPart, string serverRelativePageUrl)
        {
            string url = serverRelativePageUrl.StartsWith("/", StringComparison.Ordinal) ? serverRelativePageUrl : web.ServerRelativeUrl.TrimEnd('/') + "/" + serverRelativePageUrl;
            File page = web.GetFileByServerRelativeUrl(url);
            if (page.Element == null)
            {
                File.Store(web, url, page.Content ?? new byte[0]);
            }
            page.Element.Add(new XElement("WebPart", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Title", webPart.WebPartTitle ?? string.Empty),
                new XAttribute("Zone", webPart.WebPartZone ?? string.Empty), new XAttribute("ZoneIndex", webPart.WebPartIndex), XElement.Parse(webPart.WebPartXml)));
        }

        /// <summary>The engine's extract: a list instance for each list of the web, then each handler's Extract.</summary>
        public static ProvisioningTemplate GetProvisioningTemplate(this Web web, ProvisioningTemplateCreationInformation creationInformation)
        {
            // Records only the title of each list and then runs the enabled handlers. The PnP
            // engine also extracts fields, content types, files and other site objects before the
            // handlers run.
            var template = new ProvisioningTemplate { Connector = creationInformation.FileConnector };
            template.Lists.AddRange(web.Lists.Select(l => new ListInstance { Title = l.Title }));
            using (var scope = new PnPMonitoredScope("Extensibility"))
            {
                foreach (ExtensibilityHandler handler in creationInformation.ExtensibilityHandlers.Where(h => h.Enabled).ToList())
                {
                    template = Handler(handler).Extract((ClientContext)web.Context, template, creationInformation, scope, handler.Configuration);
                }
            }
            return template;
        }

        /// <summary>The engine's apply: the handlers' tokens and the template's parameters, then each handler's Provision with its configuration parsed.</summary>
        public static void ApplyProvisioningTemplate(this Web web, ProvisioningTemplate template, ProvisioningTemplateApplyingInformation applyingInformation = null)
        {
            // Creates none of the template's lists and applies no other site objects; only the
            // enabled extensibility handlers run. The PnP engine provisions the whole template and
            // builds its token parser from the web as well.
            var ctx = (ClientContext)web.Context;
            var handlers = template.ExtensibilityHandlers.Where(h => h.Enabled).Select(h => new { h, instance = Handler(h) }).ToList();
            var parser = new TokenParser(handlers.Select(x => x.instance).OfType<IProvisioningExtensibilityTokenProvider>().SelectMany(p => p.GetTokens(ctx, template, null)), template.Parameters);
            using (var scope = new PnPMonitoredScope("Extensibility"))
            {
                foreach (var handler in handlers)
                {
                    handler.instance.Provision(ctx, template, applyingInformation ?? new ProvisioningTemplateApplyingInformation(), parser, scope, parser.ParseString(handler.h.Configuration));
                }
            }
        }

        private static IProvisioningExtensibilityHandler Handler(ExtensibilityHandler handler)
        {
            return (IProvisioningExtensibilityHandler)Activator.CreateInstance(Type.GetType(handler.Type + ", " + handler.Assembly, true));
        }
    }
}
