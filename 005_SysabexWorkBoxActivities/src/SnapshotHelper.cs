/*
 * Produces diagnostic text for workflow activities that implement WBIActivity. GetPermanentState
 * builds a report of "Key: value" lines covering the activation parameters, host network and OS
 * details, processor and domain data read through WMI, the sender's dependency property values,
 * the farm build, and whether two SharePoint assemblies are loaded. CreateSnapshot serializes the
 * sender to workflow markup and appends that text to the sender's Snapshots list, so repeated
 * calls accumulate one entry each. The activities reach both through their PermanentState property
 * and CreateSnapshot method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.Net;
using System.Management;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Diagnostics;
using Microsoft.SharePoint.Administration;

namespace Sysabex.WorkBox.Activities
{
    internal static class SnapshotHelper
    {
        /// <summary>
        /// Returns null when the activity has no activation parameters and the full report
        /// otherwise. The DNS, OS, dependency-property, farm and assembly steps run outside any try
        /// block, so an exception there propagates out of this method. The two WMI sections swallow
        /// their own failures.
        /// </summary>
        public static string GetPermanentState(WBIActivity sender)
        {
            //Not bound to the context
            if (sender.__InitParams == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder();

            result.Append("ListUrl: ");
            result.Append(sender.__InitParams.WebUrl);
            // The web URL and list URL are appended one after the other with nothing between them,
            // so the value is their plain concatenation.
            result.AppendLine(sender.__InitParams.ListUrl);

            result.Append("ItemId: ");
            result.AppendLine(sender.__InitParams.ItemId.ToString());

            result.Append("WorkflowName: ");
            result.AppendLine(sender.__InitParams.TemplateName);

            result.Append("WorkflowId: ");
            result.AppendLine(sender.__InitParams.WorkflowId.ToString());

            //WorkBox
            result.Append("WorkBox Version: ");
            result.AppendLine("1.0.0.10");

            //TCP/IP
            string hostname = Dns.GetHostName();
            IPHostEntry host = Dns.GetHostEntry(hostname);
            IPAddress[] ipAddresses = host.AddressList;
            result.Append("IP: ");
            // The separator goes before every address except the first, so two addresses give "IP:
            // a, b" and none gives "IP: " followed by a line end.
            for (int i = 0; i < ipAddresses.Length; ++i)
            {
                IPAddress ipAddress = ipAddresses[i];

                if (i > 0)
                {
                    result.Append(", ");
                }
                result.Append(ipAddress);
            }
            result.AppendLine();

            //OsVersion
            result.Append("OsVersion: ");
            result.AppendLine(Environment.OSVersion.Version.ToString());
            result.Append("OsServicePack: ");
            result.AppendLine(Environment.OSVersion.ServicePack);


            //CpuInfo
            try
            {
                // Any WMI failure lands in the outer catch. Lines appended before the failure stay
                // in the report, so the CPU section can be partial.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Processor"))
                {
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        result.Append("CpuCount: ");
                        result.AppendLine(collection.Count.ToString());
                        // Zero-based counter that gives each processor returned by the query its
                        // own CpuId line.
                        int cpuId = 0;
                        foreach (ManagementObject mo in collection)
                        {
                            result.Append("CpuId: ");
                            result.AppendLine(cpuId.ToString());

                            string cpuName = (string)mo["Name"];
                            result.Append("CpuName: ");
                            result.AppendLine(cpuName);
                            try
                            {
                                // The unboxing cast throws if the value is missing or not an int,
                                // and then neither the label nor a value is written for this
                                // field.
                                int architecture = (int)mo["Architecture"];
                                string archName = null;
                                switch (architecture)
                                {
                                    case 0:
                                        archName = "x86";
                                        break;
                                    case 1:
                                        archName = "MIPS";
                                        break;
                                    case 2:
                                        archName = "Alpha";
                                        break;
                                    case 3:
                                        archName = "PowerPC";
                                        break;
                                    case 6:
                                        archName = "Intel Itanium Processor Family (IPF)";
                                        break;
                                    case 9:
                                        archName = "x64";
                                        break;
                                }
                                result.Append("CpuArchitecture: ");
                                result.AppendLine(archName);
                            }
                            catch { } //Suppress errors - wrong property name
                            try
                            {
                                int numberOfCores = (int)mo["NumberOfCores"];
                                result.Append("CpuCores: ");
                                result.AppendLine(numberOfCores.ToString());
                            }
                            catch { }
                            cpuId++;
                        }
                    }
                }
            }
            catch { }
            try
            {
                SelectQuery Sq = new SelectQuery(@"Win32_ComputerSystem");
                using (ManagementObjectSearcher Moc = new ManagementObjectSearcher(Sq))
                {
                    foreach (ManagementObject Mo in Moc.Get())
                    {
                        // Both branches append the same "domain" property; only the label changes
                        // with partofdomain.
                        Boolean partOfDomain = (bool)Mo["partofdomain"];
                        result.Append("PartOfDomain: ");
                        result.AppendLine(partOfDomain.ToString());
                        if (partOfDomain)
                            result.Append("Domain: ");
                        else
                            result.Append("Workgroup: ");
                        result.AppendLine(Mo["domain"].ToString());
                    }
                }
            }
            catch { }
            //Properties
            IList<DependencyProperty> properties = DependencyProperty.FromType(sender.GetType());
            // The count covers every property FromType returns. The loop below prints only those
            // whose owner type derives from Activity, so there can be fewer printed lines than the
            // count says.
            result.Append("DependencyProperties: ");
            result.AppendLine(properties.Count.ToString());
            foreach (DependencyProperty property in properties)
            {
                if (property.OwnerType.IsSubclassOf(typeof(Activity)))
                {
                    string name = property.Name;
                    Type type = property.PropertyType;
                    object value = ((Activity)sender).GetValue(property);
                    // string.Format prints a null value as nothing after the colon.
                    string summary = string.Format("Property {0} of type {1}: {2}", name, type.FullName, value);
                    result.AppendLine(summary);
                }
            }

            result.Append("WssVersion: ");
            result.AppendLine(SPFarm.Local.BuildVersion.ToString());

            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            var searchedAssemblies = new List<string>(new[] { "Microsoft.SharePoint.Publishing", "Microsoft.SharePoint.Portal" });
            var foundAssemblies = new List<string>();
            //Scan assemblies loaded in memory of current process
            foreach (Assembly assembly in loadedAssemblies)
            {
                // Keeps the simple name, the part of FullName before the first comma, so version,
                // culture and key token do not affect the match.
                var id = assembly.FullName.Substring(0, assembly.FullName.IndexOf(','));
                if (searchedAssemblies.Contains(id))
                {
                    // One entry is added per matching loaded assembly, so a name loaded twice
                    // counts twice in SharePointAssembliesFound.
                    foundAssemblies.Add(id);
                }
            }
            result.Append("SharePointAssembliesFound: ");
            result.AppendLine(foundAssemblies.Count.ToString());
            // Writes one "name: True/False" line per searched name in fixed order, whatever the
            // count above says.
            foreach (string assemblyInfo in searchedAssemblies)
            {
                var isFound = foundAssemblies.Contains(assemblyInfo);
                result.Append(assemblyInfo);
                result.Append(": ");
                result.AppendLine(isFound.ToString());
            }
            return result.ToString();
        }

        public static string CreateSnapshot(WBIActivity sender)
        {
            // Serializes into an in-memory UTF-8 stream, then reads it back as a string.
            ActivityMarkupSerializer serializer = new ActivityMarkupSerializer();
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            serializer.Serialize(writer, sender);
            // The writer is flushed before rewinding, so the read sees the whole markup.
            writer.Flush();
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            string result = reader.ReadToEnd();
            // Each call appends a new entry; nothing here removes or caps earlier snapshots.
            sender.Snapshots.Add(result);
            return result;
        }
    }
}
