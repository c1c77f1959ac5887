namespace Sysabex.SharePointColumnProtectorPro.Business
{
    using System;
    using System.Xml.Serialization;
    using Sysabex.SharePointColumnProtectorPro;
    using Microsoft.SharePoint;

    /// <summary>
    /// Content types configuration.
    /// </summary>
    [XmlRoot("ContentTypes")]
    public class ContentTypeConfiguration
    {
        /// <summary>
        /// Gets or sets the content types.
        /// </summary>
        [XmlArray("ContentTypes")]
        [XmlArrayItem("ContentType")]
        public ContentType[] ContentTypes { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating which level of permissions will be ignored.
        /// </summary>
        [XmlAttribute("IgnoreSCPLevel")]
        public IgnoreSCPLevel IgnoreSCPLevel { get; set; }

        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        [XmlAttribute("LastModified")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets the SharePoint list.
        /// </summary>
        [XmlAttribute("List")]
        public Guid List { get; set; }

        /// <summary>
        /// ContentTypeConfiguration constructor.
        /// </summary>
        public ContentTypeConfiguration()
        {
        }

        /// <summary>
        /// This constructor will load all content types of specific SharePoint list.
        /// </summary>
        /// <param name="spList">SharePoint list.</param>
        /// <param name="copyListPermissions">Default value of inheriting SCP configuration for specific content type.</param>
        public ContentTypeConfiguration(SPList spList, bool copyListPermissions)
        {
            // New configurations start at the ManageList ignore level; the parameterless
            // constructor leaves the enum default for the serializer instead.
            this.IgnoreSCPLevel = IgnoreSCPLevel.ManageList;
            this.List = spList.ID;
            // UTC is stored so the serialized timestamp does not depend on the server's time zone.
            this.LastModified = DateTime.UtcNow;

            var contentTypes = new System.Collections.Generic.List<ContentType>();
            // One entry per list content type, in the list's own order; an empty collection yields
            // an empty array rather than null.
            foreach (SPContentType contentType in spList.ContentTypes)
            {
                // Each ContentType constructor reads fields back from its parent list, so spList
                // must be the parent of these content types.
                contentTypes.Add(new ContentType(contentType, copyListPermissions));
            }

            this.ContentTypes = contentTypes.ToArray();
        }
    }
}
