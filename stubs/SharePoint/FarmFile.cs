// Stand-in for SharePoint: reads the in-memory farm from the XML farm file named by SP_FARM
// (default stubs/farm.xml, looked for from the working folder and the program's folder upwards),
// and keeps what SharePoint keeps beside it: the farm's property bag, persisted objects, running
// jobs, and who the current user is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static partial class FarmFile
    {
        private static XElement root;
        internal static string Path;
        internal static Dictionary<Guid, System.Workflow.Runtime.WorkflowInstance> Workflows = new Dictionary<Guid, System.Workflow.Runtime.WorkflowInstance>();
        internal static Hashtable Properties = new Hashtable();
        internal static Dictionary<Guid, SPPersistedObject> Objects = new Dictionary<Guid, SPPersistedObject>();
        internal static List<SPRunningJob> RunningJobs = new List<SPRunningJob>();

        [ThreadStatic]
        internal static bool Elevated;

        internal static XElement Root
        {
            get
            {
                if (root == null)
                {
                    Path = Locate();
                    root = XDocument.Load(Path).Root;
                }
                return root;
            }
        }

        /// <summary>Drops the farm read so far; the next use reads the farm file again.</summary>
        internal static void Reset()
        {
            root = null;
            Properties = new Hashtable();
            Objects = new Dictionary<Guid, SPPersistedObject>();
            RunningJobs = new List<SPRunningJob>();
            Workflows = new Dictionary<Guid, System.Workflow.Runtime.WorkflowInstance>();
        }

        private static string Locate()
        {
            string path = Environment.GetEnvironmentVariable("SP_FARM");
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            foreach (string start in new[] { Environment.CurrentDirectory, AppDomain.CurrentDomain.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = System.IO.Path.Combine(dir.FullName, "stubs", "farm.xml");
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            throw new FileNotFoundException("No farm file: set SP_FARM or add stubs/farm.xml.");
        }

        /// <summary>
        /// The login of the current user: the signed-in user of the current request, else SP_USER,
        /// else empty (then a site's first administrator stands for the user).
        /// </summary>
        internal static string CurrentLogin
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context != null && context.User != null && !string.IsNullOrEmpty(context.User.Identity.Name))
                {
                    return context.User.Identity.Name;
                }
                return Environment.GetEnvironmentVariable("SP_USER") ?? string.Empty;
            }
        }

        /// <summary>The farm's directory account (Account element) of a login; null when there is none.</summary>
        internal static XElement Account(string login)
        {
            return Root.Elements("Account").FirstOrDefault(a => Attr(a, "Login").Equals(login, StringComparison.OrdinalIgnoreCase));
        }

        internal static string Attr(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? string.Empty : attribute.Value;
        }

        internal static bool Flag(XElement element, string name)
        {
            return Attr(element, name).Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        internal static Guid Id(XElement element)
        {
            return new Guid(Attr(element, "Id"));
        }

        internal static XElement ById(string name, Guid id)
        {
            foreach (XElement element in Root.Descendants(name))
            {
                if (element.Attribute("Id") != null && Id(element) == id)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>The text the farm file keeps for a value.</summary>
        internal static string Text(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
