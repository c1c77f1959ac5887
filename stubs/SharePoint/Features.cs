// Stand-in for SharePoint's feature receivers, web-part pages, list templates, the setup folder
// ("hive": SP_HIVE, default the folder hive beside the farm file) and the IIS settings of web
// applications (the folder their pages are served from: SP_SITE, default the folder site beside
// the farm file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; private set; }
    }

    /// <summary>The code a feature runs when it is activated, deactivated, installed or uninstalled.</summary>
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPListTemplate
    {
        internal SPListTemplate(string internalName, SPListTemplateType type)
        {
            InternalName = internalName;
            Type = type;
        }

        public string InternalName { get; private set; }

        public SPListTemplateType Type { get; private set; }
    }

    public class SPListTemplateCollection : SPElementCollection<SPListTemplate>
    {
        internal SPListTemplateCollection()
            : base(new[] { new SPListTemplate("custlist", SPListTemplateType.GenericList), new SPListTemplate("doclib", SPListTemplateType.DocumentLibrary) })
        {
        }
    }

    public partial class SPWeb
    {
        public SPListTemplateCollection ListTemplates
        {
            get { return new SPListTemplateCollection(); }
        }
    }

    public partial class SPListCollection
    {
        public Guid Add(string title, string description, SPListTemplate template)
        {
            return Add(title, description, template.Type);
        }
    }

    public partial class SPList
    {
        public string Title
        {
            get { return FarmFile.Attr(Element, "Title"); }
            set { Element.SetAttributeValue("Title", value); }
        }

        public bool Hidden
        {
            get { return FarmFile.Flag(Element, "Hidden"); }
            set { Element.SetAttributeValue("Hidden", value ? "true" : null); }
        }
    }

    public static partial class SPEncode
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>A page of SharePoint; here an ASP.NET page.</summary>
    public class WebPartPage : System.Web.UI.Page
    {
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus { Online, Disabled, Offline, Unprovisioning, Provisioning, Upgrading }

    public class SPServiceInstance
    {
        public SPObjectStatus Status
        {
            get { return SPObjectStatus.Online; }
        }
    }

    public class SPWebServiceInstance : SPServiceInstance
    {
        public static SPWebServiceInstance LocalAdministration
        {
            get { return new SPWebServiceInstance(); }
        }
    }

    public class SPIisSettings
    {
        internal SPIisSettings(string path)
        {
            Path = new DirectoryInfo(path);
        }

        public DirectoryInfo Path { get; private set; }
    }

    public partial class SPWebApplication
    {
        /// <summary>The IIS settings of each zone: the default zone, served from the site folder.</summary>
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings
        {
            get { return new Dictionary<SPUrlZone, SPIisSettings> { { SPUrlZone.Default, new SPIisSettings(FarmFile.Folder("SP_SITE", "site")) } }; }
        }
    }

    public partial class SPWebService
    {
        public static SPWebService AdministrationService
        {
            get { return new SPWebService(); }
        }

        /// <summary>Copies application content to the server's web sites; the host serves it as it is.</summary>
        public void ApplyApplicationContentToLocalServer()
        {
        }
    }

    internal static partial class FarmFile
    {
        /// <summary>A folder named by the environment variable, else the named folder beside the farm file.</summary>
        internal static string Folder(string variable, string name)
        {
            string folder = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(folder))
            {
                XElement loaded = Root;
                folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)), name);
            }
            return folder;
        }
    }
}
