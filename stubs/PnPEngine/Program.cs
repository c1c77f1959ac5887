// Stand-in for a PnP provisioning run on the farm file's farm (SP_FARM):
//   extract WEBURL FOLDER TYPE=CONFIGURATION ...   extracts a template of the web into FOLDER/template.xml,
//                                                  each handler named by type with its configuration
//   apply WEBURL FOLDER [NAME=VALUE ...]           applies FOLDER/template.xml to the web, with the
//                                                  template parameters given
// Option --save FILE writes the farm, as the run left it, to FILE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Framework.Provisioning.Connectors;
using OfficeDevPnP.Core.Framework.Provisioning.Model;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers;

namespace PnPEngine
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var words = new List<string>(args);
            int option = words.IndexOf("--save");
            string save = option >= 0 ? words[option + 1] : null;
            if (option >= 0)
            {
                words.RemoveRange(option, 2);
            }
            if (words.Count < 3 || (words[0] != "extract" && words[0] != "apply"))
            {
                Console.Error.WriteLine("usage: PnPEngine extract WEBURL FOLDER TYPE=CONFIGURATION ... | apply WEBURL FOLDER [NAME=VALUE ...] [--save FILE]");
                return 2;
            }
            var pairs = words.Skip(3).Select(w => w.Split(new[] { '=' }, 2)).ToList();
            using (var ctx = new ClientContext(words[1]))
            {
                // The run's user (SP_USER) is the one the engine signs in with.
                string user = Environment.GetEnvironmentVariable("SP_USER");
                if (!string.IsNullOrEmpty(user))
                {
                    ctx.Credentials = new System.Net.NetworkCredential(user, string.Empty);
                }
                var connector = new FileSystemConnector(words[2], string.Empty);
                string file = Path.Combine(words[2], "template.xml");
                if (words[0] == "extract")
                {
                    Directory.CreateDirectory(words[2]);
                    var creation = new ProvisioningTemplateCreationInformation(ctx.Web) { FileConnector = connector };
                    foreach (string[] pair in pairs)
                    {
                        Type type = Type.GetType(pair[0], true);
                        creation.ExtensibilityHandlers.Add(new ExtensibilityHandler { Type = type.FullName, Assembly = type.Assembly.FullName, Enabled = true, Configuration = pair.Length > 1 ? pair[1] : null });
                    }
                    // template.xml holds only lists with their data rows and extensibility
                    // handlers, in the plain format that Write below produces and Read expects.
                    // PnP's own provisioning schema is namespaced and much larger, so only
                    // templates written by this program can be applied by it.
                    Write(ctx.Web.GetProvisioningTemplate(creation)).Save(file);
                    Console.WriteLine("Template written to " + file);
                }
                else
                {
                    ProvisioningTemplate template = Read(XElement.Load(file));
                    template.Connector = connector;
                    foreach (string[] pair in pairs)
                    {
                        template.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
                    }
                    ctx.Web.ApplyProvisioningTemplate(template);
                    Console.WriteLine("Template applied to " + ctx.Web.Url);
                }
            }
            if (save != null)
            {
                FarmFile.Root.Save(save);
            }
            return 0;
        }

        private static XElement Write(ProvisioningTemplate template)
        {
            return new XElement("ProvisioningTemplate",
                new XElement("Lists", template.Lists.Select(l => new XElement("ListInstance", new XAttribute("Title", l.Title),
                    new XElement("DataRows", l.DataRows.Select(r => new XElement("DataRow", r.Values.Select(v => new XElement("Property", new XAttribute("Key", v.Key), new XAttribute("Value", v.Value))))))))),
                new XElement("ExtensibilityHandlers", template.ExtensibilityHandlers.Select(h => new XElement("Provider", new XAttribute("Enabled", h.Enabled),
                    new XAttribute("HandlerType", h.Type + ", " + h.Assembly), new XElement("Configuration", h.Configuration)))));
        }

        private static ProvisioningTemplate Read(XElement root)
        {
            var template = new ProvisioningTemplate();
            foreach (XElement list in root.Element("Lists").Elements("ListInstance"))
            {
                var instance = new ListInstance { Title = (string)list.Attribute("Title") };
                instance.DataRows.AddRange(list.Element("DataRows").Elements("DataRow").Select(r => new DataRow(r.Elements("Property").ToDictionary(p => (string)p.Attribute("Key"), p => (string)p.Attribute("Value")))));
                template.Lists.Add(instance);
            }
            foreach (XElement provider in root.Element("ExtensibilityHandlers").Elements("Provider"))
            {
                string[] type = ((string)provider.Attribute("HandlerType")).Split(new[] { ", " }, 2, StringSplitOptions.None);
                template.ExtensibilityHandlers.Add(new ExtensibilityHandler { Type = type[0], Assembly = type[1], Enabled = (bool)provider.Attribute("Enabled"), Configuration = (string)provider.Element("Configuration") });
            }
            return template;
        }
    }
}
