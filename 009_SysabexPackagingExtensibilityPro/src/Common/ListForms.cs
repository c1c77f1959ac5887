using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sysabex.Packaging.Common
{
    /// <summary>A web part of a list form: its title, the template file holding its XML, and its place.</summary>
    public class WebPart
    {
        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string ContentsReferenceFile { get; set; }

        [XmlAttribute]
        public uint Order { get; set; }

        [XmlAttribute]
        public string Zone { get; set; }
    }

    /// <summary>A list form page: its file (Src) in its folder, its kind and its web parts.</summary>
    public class Form
    {
        public Form()
        {
            WebParts = new List<WebPart>();
        }

        [XmlAttribute]
        public string Src { get; set; }

        [XmlAttribute]
        public string Folder { get; set; }

        [XmlAttribute]
        public Microsoft.SharePoint.Client.PageType Type { get; set; }

        [XmlArrayItem("WebPart")]
        public List<WebPart> WebParts { get; set; }
    }

    public class FormCollection : List<Form>
    {
    }

    /// <summary>A list's forms and the web-relative URLs of its default forms.</summary>
    public class List
    {
        [XmlAttribute]
        public string ListTitle { get; set; }

        [XmlAttribute]
        public string DefaultDisplayFormUrl { get; set; }

        [XmlAttribute]
        public string DefaultNewFormUrl { get; set; }

        [XmlAttribute]
        public string DefaultEditFormUrl { get; set; }

        [XmlArrayItem("Form")]
        public FormCollection Forms { get; set; }
    }

    /// <summary>The list forms handler's configuration: the lists whose forms it extracts and provisions.</summary>
    public class ListFormsProviderConfig
    {
        [XmlElement("List")]
        public List<List> List { get; set; }
    }
}
