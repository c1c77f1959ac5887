// Stand-in for SharePoint's Microsoft.SharePoint.Utilities and WorkflowActions: localized
// resources, principal lookup and the workflow context.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Utilities
{
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    public class SPPrincipalInfo
    {
        internal SPPrincipalInfo(string loginName)
        {
            LoginName = loginName;
            DisplayName = loginName;
            Email = string.Empty;
        }

        public string LoginName { get; private set; }

        public string DisplayName { get; private set; }

        public string Email { get; private set; }
    }

    public static partial class SPUtility
    {
        /// <summary>Sends an HTML mail (headers to, cc, bcc, from, subject) through the web application's outbound mail server.</summary>
        public static bool SendEmail(SPWeb web, System.Collections.Specialized.StringDictionary headers, string body)
        {
            Microsoft.SharePoint.Administration.SPWebApplication application = web.Site.WebApplication;
            var message = new System.Net.Mail.MailMessage { From = new System.Net.Mail.MailAddress(headers["from"] ?? application.OutboundMailSenderAddress),
                Subject = headers["subject"], Body = body, IsBodyHtml = true };
            foreach (string key in new[] { "to", "cc", "bcc" })
            {
                if (!string.IsNullOrEmpty(headers[key]))
                {
                    (key == "to" ? message.To : key == "cc" ? message.CC : message.Bcc).Add(headers[key].Replace(';', ','));
                }
            }
            string port = FarmFile.Attr(application.Element, "OutboundMailPort");
            new System.Net.Mail.SmtpClient(application.OutboundMailServiceInstance.Server.Address, port.Length == 0 ? 25 : int.Parse(port)).Send(message);
            return true;
        }

        /// <summary>A folder of the setup folder ("hive").</summary>
        public static string GetGenericSetupPath(string subdirectory)
        {
            return Path.Combine(FarmFile.Folder("SP_HIVE", "hive"), subdirectory);
        }

        /// <summary>
        /// "$Resources:file,key" read from file.resx (or file.&lt;culture&gt;.resx) in the hive's
        /// Resources folder; the source text itself when it names no resource that is found.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith("$Resources:", StringComparison.Ordinal))
            {
                return source;
            }
            string[] parts = source.Substring("$Resources:".Length).TrimEnd(';').Split(',');
            string file = parts.Length > 1 ? parts[0].Trim() : defaultResourceFile;
            string key = parts[parts.Length - 1].Trim();
            string culture = new CultureInfo((int)language).Name;
            foreach (string folder in new[] { GetGenericSetupPath("Resources") })
            {
                foreach (string name in new[] { file + "." + culture + ".resx", file + ".resx" })
                {
                    string path = Path.Combine(folder, name);
                    if (File.Exists(path))
                    {
                        using (var reader = new ResXResourceReader(path))
                        {
                            foreach (DictionaryEntry entry in reader)
                            {
                                if ((string)entry.Key == key)
                                {
                                    return entry.Value as string;
                                }
                            }
                        }
                    }
                }
            }
            return source;
        }

        /// <summary>A Windows account or group resolves to itself.</summary>
        public static SPPrincipalInfo ResolveWindowsPrincipal(SPWebApplication webApp, string input, SPPrincipalType scopes, bool addToUserInfoList)
        {
            return new SPPrincipalInfo(input);
        }
    }
}

namespace Microsoft.SharePoint.WorkflowActions
{
    /// <summary>A workflow variable of a workflow built by a designer: its name and type name.</summary>
    public class WorkflowDataField
    {
        public WorkflowDataField(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public WorkflowDataField()
        {
        }

        public string Name { get; set; }

        public string Type { get; set; }
    }

    public class WorkflowDataFieldsCollection : System.Collections.Generic.List<WorkflowDataField>
    {
        public WorkflowDataFieldsCollection(System.Workflow.ComponentModel.Activity owner)
        {
        }
    }

    public static class Helper
    {
        /// <summary>
        /// The text with each "[%Variable: name%]" replaced by the value of that workflow variable
        /// of the root activity.
        /// </summary>
        public static string ProcessStringField(string str, System.Workflow.ComponentModel.Activity activity, WorkflowContext context)
        {
            return System.Text.RegularExpressions.Regex.Replace(str ?? string.Empty, @"\[%Variable:\s*([^%]+?)\s*%\]", match =>
                Convert.ToString(new System.Workflow.ComponentModel.ActivityBind(activity.Name, match.Groups[1].Value).GetRuntimeValue(activity), CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The site and web a workflow runs in.</summary>
    public class WorkflowContext
    {
        public WorkflowContext(SPWeb web)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }

        public SPSite Site
        {
            get { return Web.Site; }
        }
    }
}
