namespace Sysabex.SharePointColumnProtectorPro.Business
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Sysabex.SharePointColumnProtectorPro.Business;
    using Sysabex.SharePointColumnProtectorPro.Resources;
    using Microsoft.SharePoint;

    /// <summary>
    /// SharePoint content type.
    /// </summary>
    public class ContentType
    {
        /// <summary>
        /// ContentType constructor.
        /// </summary>
        public ContentType()
        {
            // These defaults also apply when the XML serializer creates instances, so attributes
            // missing from stored XML read as unavailable, inheriting list permissions and without
            // custom settings.
            this.Available = false;
            this.CopyListPermissions = true;
            this.CustomSettings = false;
        }

        /// <summary>
        /// ContentType constructor.
        /// </summary>
        /// <param name="contenTypeId">Content type ID.</param>
        /// <param name="copyListPermissions">Default value of inheriting SCP configuration for specific content type.</param>
        public ContentType(string contenTypeId, bool copyListPermissions)
            : this()
        {
            this.Id = contenTypeId;
            // Overrides the default of true set by the parameterless constructor.
            this.CopyListPermissions = copyListPermissions;
        }

        /// <summary>
        /// ContentType constructor.
        /// </summary>
        /// <param name="spList">Instance of SharePoint list.</param>
        /// <param name="contenTypeId">Content type ID.</param>
        /// <param name="copyListPermissions">Default value of inheriting SCP configuration for specific content type.</param>
        public ContentType(SPList spList, string contenTypeId, bool copyListPermissions)
            : this(contenTypeId, copyListPermissions)
        {
            // Looks the type up again by ID in the list, so the ID must belong to a content type
            // of spList.
            SPContentType contenType = spList.ContentTypes[new SPContentTypeId(this.Id)];
            var fields = new List<Field>();

            foreach (SPField field in contenType.Fields)
            {
                // Fields that ContentTypeManager reports as disabled are left out of the
                // configuration entirely.
                if (ContentTypeManager.FieldDisabled(field))
                    continue;
                
                var listField = new Field(field, contenType.ParentList, copyListPermissions);
                fields.Add(listField);
            }

            // Only Item-derived types that are neither documents nor folders get the Attachments
            // field, since only such list items carry it.
            var scpContentTypeID = contenType.Id;

            // If the content type is a child of Item and is not a child of Document or Folder
            // the list's Attachments field is added
            if (scpContentTypeID.IsChildOf(SPBuiltInContentTypeId.Item)
                && !scpContentTypeID.IsChildOf(SPBuiltInContentTypeId.Document)
                && !scpContentTypeID.IsChildOf(SPBuiltInContentTypeId.Folder))
            {
                // Processing the attachments column on items
                var attachmentsCol = spList.Fields.GetFieldByInternalName("Attachments");

                // A list may lack the Attachments field, in which case nothing is added.
                if (attachmentsCol != null)
                {
                    var scpAttachment = new Field(attachmentsCol, contenType.ParentList, copyListPermissions);
                    fields.Add(scpAttachment);
                }
            }

            // The Created field, which stands for the created and modified info, is not among the
            // content type's fields, so it is fetched from the list by its fixed ID and appended to
            // every content type.
            SPField createdInfo = spList.Fields[SPBuiltInFieldId.Created];
            var createdInfoField = new Field(createdInfo, spList, copyListPermissions);
            fields.Add(createdInfoField);

            // Order of the array is content type fields first, then Attachments if any, then the
            // created info field.
            this.Fields = fields.ToArray();
        }

        /// <summary>
        /// ContentType constructor.
        /// </summary>
        /// <param name="spContentType">Instance of SharePoint content type.</param>
        /// <param name="copyListPermissions">Default value of inheriting SCP configuration for specific content type.</param>
        public ContentType(SPContentType spContentType, bool copyListPermissions)
            : this(spContentType.ParentList, spContentType.Id.ToString(), copyListPermissions)
        {
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets description of available property.
        /// </summary>
        public string AvailableDesc
        {
            // Display text only; not serialized because it has no setter.
            get
            {
                if (!this.Available)
                {
                    return Sysabex_SharepointColumnProtectorPro.ContentType_AvailableOffDesc;
                }

                return Sysabex_SharepointColumnProtectorPro.ContentType_AvailableOnDesc;
            }
        }

        /// <summary>
        /// Gets action text of available property.
        /// </summary>
        public string AvailableActionText
        {
            get
            {
                if (!this.Available)
                {
                    return Sysabex_SharepointColumnProtectorPro.ContentType_AvailableOffActionText;
                }

                return Sysabex_SharepointColumnProtectorPro.ContentType_AvailableOnActionText;
            }
        }

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [XmlAttribute("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether content type is available.
        /// </summary>
        [XmlAttribute("Available")]
        public bool Available { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether specific content type has set custom security. Otherwise it inherits the settings of the
        /// parent content type.
        /// </summary>
        [XmlAttribute("CustomSettings")]
        public bool CustomSettings  { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether specific content type inherits parent list SCP configuration when SCP configuration is changed.
        /// </summary>
        [XmlAttribute("CopyListPermissions")]
        public bool CopyListPermissions { get; set; }

        /// <summary>
        /// Gets or sets the content type fields.
        /// </summary>
        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public Field[] Fields { get; set; }
    }
}
