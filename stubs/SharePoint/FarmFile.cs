// Stand-in for SharePoint: reads the in-memory farm from the XML farm file named by SP_FARM
// (default stubs/farm.xml, looked for from the working folder and the program's folder upwards).
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static class FarmFile
    {
        private static XElement root;

        internal static XElement Root
        {
            get
            {
                if (root == null)
                {
                    root = XDocument.Load(Locate()).Root;
                }
                return root;
            }
        }

        /// <summary>Drops the farm read so far; the next use reads the farm file again.</summary>
        internal static void Reset()
        {
            root = null;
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
                    string candidate = Path.Combine(dir.FullName, "stubs", "farm.xml");
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            throw new FileNotFoundException("No farm file: set SP_FARM or add stubs/farm.xml.");
        }

        internal static string Attr(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? string.Empty : attribute.Value;
        }

        internal static Guid Id(XElement element)
        {
            return new Guid(Attr(element, "Id"));
        }

        internal static XElement ById(string name, Guid id)
        {
            foreach (XElement element in Root.Descendants(name))
            {
                if (Id(element) == id)
                {
                    return element;
                }
            }
            return null;
        }
    }
}
