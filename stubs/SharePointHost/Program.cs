// Stand-in for the SharePoint host: does SharePoint's part for hosted code, on the in-memory farm of
// the farm file (SP_FARM). Commands, several joined by "then", run in order on one farm:
//   workflow ASSOCIATION WEBURL LIST ITEMID   starts the list's workflow association on the item,
//                                             runs it to its end and prints its status and variables
//   feature activate|deactivate FEATUREID [SITEURL]
//                                             activates or deactivates a farm feature, or a site
//                                             collection's (its receiver runs)
//   feature install|uninstall FEATUREID       runs the receiver of an installed or uninstalled feature
//   job run JOBNAME                           runs a timer job of a web application now
//   item delete WEBURL LIST ITEMID            deletes a list item (the list's event receivers run)
//   serve                                     serves the pages of every web application at its URL
// Option --save FILE writes the farm, as the commands left it, to FILE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var words = new List<string>(args);
            string save = null;
            int option = words.IndexOf("--save");
            if (option >= 0 && option + 1 < words.Count)
            {
                save = words[option + 1];
                words.RemoveRange(option, 2);
            }
            if (words.Count == 0)
            {
                Console.Error.WriteLine("usage: SharePointHost COMMAND [then COMMAND ...] [--save FILE]");
                return 2;
            }
            try
            {
                Deploy();
                var commands = new List<string[]>();
                for (int start = 0; start < words.Count;)
                {
                    int end = words.IndexOf("then", start);
                    end = end < 0 ? words.Count : end;
                    commands.Add(words.GetRange(start, end - start).ToArray());
                    start = end + 1;
                }
                bool serve = commands.Last()[0] == "serve";
                if (!serve)
                {
                    int failed = 0;
                    foreach (string[] command in commands)
                    {
                        failed += Commands.Run(command, Console.Out);
                    }
                    if (save != null)
                    {
                        FarmFile.Root.Save(save);
                    }
                    return failed == 0 ? 0 : 1;
                }
                // The pages and the commands before them share the ASP.NET application's farm.
                string site = FarmFile.Folder("SP_SITE", "site");
                var server = (Server)ApplicationHost.CreateApplicationHost(typeof(Server), "/", site);
                server.Prepare(FarmFile.Folder("SP_HIVE", "hive"));
                foreach (string[] command in commands.Take(commands.Count - 1))
                {
                    Console.Write(server.Run(command));
                }
                string[] prefixes = FarmFile.Root.Elements("CentralAdministration").Concat(FarmFile.Root.Elements("WebApplication"))
                    .Select(e => new Uri(FarmFile.Attr(e, "Url")).GetLeftPart(UriPartial.Authority) + "/").Distinct().ToArray();
                Console.WriteLine("Serving " + string.Join(" ", prefixes));
                server.Listen(prefixes);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Lays out what SharePoint's setup would: the parts' resources in the hive's Resources
        /// folder, the stock web services in ISAPI, the control templates and stock list pages in Template, and the site folder with the parts' assemblies in bin
        /// and their pages in _admin and _layouts.
        /// </summary>
        private static void Deploy()
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string hive = FarmFile.Folder("SP_HIVE", "hive");
            string site = FarmFile.Folder("SP_SITE", "site");
            Copy(Path.Combine(here, "Resources"), Path.Combine(hive, "Resources"), "*.resx");
            Copy(Path.Combine(here, "ADMIN"), Path.Combine(site, "_admin"), "*.aspx");
            Copy(Path.Combine(here, "LAYOUTS"), Path.Combine(site, "_layouts"), "*.as?x", SearchOption.AllDirectories);
            Copy(Path.Combine(here, "ISAPI"), Path.Combine(hive, "ISAPI"), "*.asmx", SearchOption.AllDirectories);
            Copy(Path.Combine(here, "Template"), Path.Combine(hive, "Template"), "*.as?x", SearchOption.AllDirectories);
            Copy(here, Path.Combine(site, "bin"), "*.dll");
            Copy(here, Path.Combine(site, "bin"), "*.exe");
            Copy(Path.Combine(here, "App_GlobalResources"), Path.Combine(site, "App_GlobalResources"), "wss.resx");
        }

        private static void Copy(string from, string to, string pattern, SearchOption depth = SearchOption.TopDirectoryOnly)
        {
            Directory.CreateDirectory(to);
            if (Directory.Exists(from))
            {
                foreach (string file in Directory.GetFiles(from, pattern, depth))
                {
                    string target = Path.Combine(to, file.Substring(from.TrimEnd(Path.DirectorySeparatorChar).Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
        }
    }
}
