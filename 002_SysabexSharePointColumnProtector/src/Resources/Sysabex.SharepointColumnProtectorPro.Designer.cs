#pragma warning disable 1591

namespace Sysabex.SharePointColumnProtectorPro.Resources {
    
    
    /// <summary>
    ///   Represents a strongly typed resource.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Sysabex_SharepointColumnProtectorPro {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Sysabex_SharepointColumnProtectorPro() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Sysabex.SharePointColumnProtectorPro.Resources.Sysabex.SharepointColumnProtectorPr" +
                            "o", typeof(Sysabex_SharepointColumnProtectorPro).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage SharePoint Column Protector Pro Content Types Permissions.
        /// </summary>
        internal static string AdminAction_Desc {
            get {
                return ResourceManager.GetString("AdminAction_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage SharePoint Column Protector Pro Content Types Permissions.
        /// </summary>
        internal static string AdminAction_Text {
            get {
                return ResourceManager.GetString("AdminAction_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All content types.
        /// </summary>
        internal static string AdminAspx_AllCotentTypesName {
            get {
                return ResourceManager.GetString("AdminAspx_AllCotentTypesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        internal static string AdminAspx_btnBackText {
            get {
                return ResourceManager.GetString("AdminAspx_btnBackText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ARE YOU SURE? Clear SCP 2010 configuration will:
        ///- DELETE all SCP content types
        ///- Reset list columns permissions.
        ///These changes are irreversible..
        /// </summary>
        internal static string AdminAspx_BtnClearSettings_Confirmation {
            get {
                return ResourceManager.GetString("AdminAspx_BtnClearSettings_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear SCP Configuration.
        /// </summary>
        internal static string AdminAspx_BtnClearSettings_Text {
            get {
                return ResourceManager.GetString("AdminAspx_BtnClearSettings_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This operation will clear the current SCP 2010 configuration, and reset SCP security enumeration. This operation can&apos;t be undone..
        /// </summary>
        internal static string AdminAspx_BtnClearSettings_Tooltip {
            get {
                return ResourceManager.GetString("AdminAspx_BtnClearSettings_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        internal static string AdminAspx_btnIgnreSCPLevelText {
            get {
                return ResourceManager.GetString("AdminAspx_btnIgnreSCPLevelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ARE YOU SURE? Load SCP 2010 configuration will:
        ///- DELETE all SCP content types
        ///- Reset list columns SCP permissions.
        ///These changes are irreversible.
        /// </summary>
        internal static string AdminAspx_BtnLoadSettings_Confirmation {
            get {
                return ResourceManager.GetString("AdminAspx_BtnLoadSettings_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load Configuration.
        /// </summary>
        internal static string AdminAspx_BtnLoadSettings_Text {
            get {
                return ResourceManager.GetString("AdminAspx_BtnLoadSettings_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load SCP 2010 configuration from XML file to this list. Every SCP content type and content type security setting for SCP controlled columns in this list will be overwritten. This operation can&apos;t be undone..
        /// </summary>
        internal static string AdminAspx_BtnLoadSettings_Tooltip {
            get {
                return ResourceManager.GetString("AdminAspx_BtnLoadSettings_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to reset list columns permissions?
        /// </summary>
        internal static string AdminAspx_BtnResetSettings_Confirmation {
            get {
                return ResourceManager.GetString("AdminAspx_BtnResetSettings_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset Columns Permissions.
        /// </summary>
        internal static string AdminAspx_BtnResetSettings_Text {
            get {
                return ResourceManager.GetString("AdminAspx_BtnResetSettings_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This operation will delete SCP Content Type Configuration and reset SCP only columns (columns that are visible only if user have Ovewrite permission) with default SharePoint List Security.
        /// </summary>
        internal static string AdminAspx_BtnResetSettings_Tooltip {
            get {
                return ResourceManager.GetString("AdminAspx_BtnResetSettings_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save Configuration.
        /// </summary>
        internal static string AdminAspx_BtnSaveSettings_Text {
            get {
                return ResourceManager.GetString("AdminAspx_BtnSaveSettings_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save current SCP 2010 configuration to XML file and download on client computer.
        /// </summary>
        internal static string AdminAspx_BtnSaveSettings_Tooltip {
            get {
                return ResourceManager.GetString("AdminAspx_BtnSaveSettings_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred during the operation:.
        /// </summary>
        internal static string AdminAspx_errorMessage {
            get {
                return ResourceManager.GetString("AdminAspx_errorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred during the operation:.
        /// </summary>
        internal static string AdminAspx_lblUploadDescription {
            get {
                return ResourceManager.GetString("AdminAspx_lblUploadDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In order to load SCP 2010 file following conditions must match:
        ///- Source file and current list must be created from the same SP 2010 list template.
        ///.
        /// </summary>
        internal static string AdminAspx_lblUploadName {
            get {
                return ResourceManager.GetString("AdminAspx_lblUploadName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please wait..
        /// </summary>
        internal static string AdminAspx_lblWaitMessage {
            get {
                return ResourceManager.GetString("AdminAspx_lblWaitMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set All to Disallow.
        /// </summary>
        internal static string AdminAspx_lbnTurnOffAllText {
            get {
                return ResourceManager.GetString("AdminAspx_lbnTurnOffAllText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set all current list column permissions to &apos;Disallow&apos;.
        /// </summary>
        internal static string AdminAspx_lbnTurnOffAllToolTip {
            get {
                return ResourceManager.GetString("AdminAspx_lbnTurnOffAllToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set All to Display.
        /// </summary>
        internal static string AdminAspx_lbnTurnOnAllTextCopy {
            get {
                return ResourceManager.GetString("AdminAspx_lbnTurnOnAllTextCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set all current list column permissions to &apos;Display&apos;.
        /// </summary>
        internal static string AdminAspx_lbnTurnOnAllToolTip {
            get {
                return ResourceManager.GetString("AdminAspx_lbnTurnOnAllToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please note that this operation will break inheritance on columns (including Attachments) inheriting security settings from list, and then reset to default SCP behaviour: granting &apos;Edit&apos; permission for Item Owner and &apos;Display&apos; permission to all remaining users. All SCP content type settings won&apos;t be changed..
        /// </summary>
        internal static string AdminAspx_litClearResetPermissionsTitle_Desc {
            get {
                return ResourceManager.GetString("AdminAspx_litClearResetPermissionsTitle_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset current list columns permissions.
        /// </summary>
        internal static string AdminAspx_litClearResetPermissionsTitle_Text {
            get {
                return ResourceManager.GetString("AdminAspx_litClearResetPermissionsTitle_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCP Ver.2.2 has been extended to allow users with High privileges to be excluded from SCP protection..
        /// </summary>
        internal static string AdminAspx_litIgnoreSCPSectionDesc_Text {
            get {
                return ResourceManager.GetString("AdminAspx_litIgnoreSCPSectionDesc_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignore SCP Protection Configuration for Higher SharePoint User Level.
        /// </summary>
        internal static string AdminAspx_litIgnoreSCPSectionTitle_Text {
            get {
                return ResourceManager.GetString("AdminAspx_litIgnoreSCPSectionTitle_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Here you can configurate privileges over pages in this list. All columns which will be added in the future will have this configuration set as default..
        /// </summary>
        internal static string AdminAspx_litPageDesc {
            get {
                return ResourceManager.GetString("AdminAspx_litPageDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure SharePoint column privileges. All columns which will be created in the future are going to have these permission set as default..
        /// </summary>
        internal static string AdminAspx_litPageShortDesc {
            get {
                return ResourceManager.GetString("AdminAspx_litPageShortDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Save Configuration button to download configuration from selected list to xml file on client computer. Use Load Configuration button to upload configuration from xml to selected list..
        /// </summary>
        internal static string AdminAspx_litPageShortDescLoad {
            get {
                return ResourceManager.GetString("AdminAspx_litPageShortDescLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage SharePoint Column Protector Ver.2.2 Content Types Permissions.
        /// </summary>
        internal static string AdminAspx_litPageTitle {
            get {
                return ResourceManager.GetString("AdminAspx_litPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save to an XML file all existing SCP 2010 content type configurations and settings for SCP controlled columns in this list. Load SCP 2010 configuration from XML file to replace all current SCP content types and settings for SCP controlled columns in this list..
        /// </summary>
        internal static string AdminAspx_litSaveLoadConfigurationTitle_Desc {
            get {
                return ResourceManager.GetString("AdminAspx_litSaveLoadConfigurationTitle_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save/Load SCP 2010 configurations.
        /// </summary>
        internal static string AdminAspx_litSaveLoadConfigurationTitle_Text {
            get {
                return ResourceManager.GetString("AdminAspx_litSaveLoadConfigurationTitle_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default configuration for new columns.
        /// </summary>
        internal static string AdminAspx_litSectionPermissions {
            get {
                return ResourceManager.GetString("AdminAspx_litSectionPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation completed successfully..
        /// </summary>
        internal static string AdminAspx_OperationComplitedSuccessfullyMsg {
            get {
                return ResourceManager.GetString("AdminAspx_OperationComplitedSuccessfullyMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation failed..
        /// </summary>
        internal static string AdminAspx_OperationFailedMsg {
            get {
                return ResourceManager.GetString("AdminAspx_OperationFailedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reset permissions.
        /// </summary>
        internal static string AdminAspx_ResetPermissionsHeader {
            get {
                return ResourceManager.GetString("AdminAspx_ResetPermissionsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ON/OFF.
        /// </summary>
        internal static string AdminAspx_sgvContentTypeList_ChangeStatusHeader {
            get {
                return ResourceManager.GetString("AdminAspx_sgvContentTypeList_ChangeStatusHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit content type.
        /// </summary>
        internal static string AdminAspx_sgvContentTypeList_EditContentTooltip {
            get {
                return ResourceManager.GetString("AdminAspx_sgvContentTypeList_EditContentTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string AdminAspx_sgvContentTypeList_EditHeader {
            get {
                return ResourceManager.GetString("AdminAspx_sgvContentTypeList_EditHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string AdminAspx_sgvContentTypeList_NameHeader {
            get {
                return ResourceManager.GetString("AdminAspx_sgvContentTypeList_NameHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        internal static string AdminAspx_sgvContentTypeList_StatusHeader {
            get {
                return ResourceManager.GetString("AdminAspx_sgvContentTypeList_StatusHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select SCP 2010 data file..
        /// </summary>
        internal static string AdminAspx_UploadErrorEmpty {
            get {
                return ResourceManager.GetString("AdminAspx_UploadErrorEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select .xml file..
        /// </summary>
        internal static string AdminAspx_UploadErrorExtention {
            get {
                return ResourceManager.GetString("AdminAspx_UploadErrorExtention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source file and current list must be created from the same List Template..
        /// </summary>
        internal static string AdminAspx_UploadErrorFormat {
            get {
                return ResourceManager.GetString("AdminAspx_UploadErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;The Content Type is no longer available: SCP permissions will not be applied&apos;. Set &apos;On&apos; to enable SCP permissions..
        /// </summary>
        internal static string ContentType_AvailableOffActionText {
            get {
                return ResourceManager.GetString("ContentType_AvailableOffActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicates whether SCP permissions are applied to content type. When content type SCP status is &apos;On&apos;, i.e. content type is &apos;Available&apos;, SCP permissions apply for all SCP controlled list columns. If content type SCP status is sat to &apos;Off&apos;, i.e. content type is &apos;Not available&apos; (but still is attached to list), SCP permissions are not applied and no SCP protection should be noticed..
        /// </summary>
        internal static string ContentType_AvailableOffDesc {
            get {
                return ResourceManager.GetString("ContentType_AvailableOffDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;The Content Type is available: SCP permissions are applied&apos;. Set &apos;Off&apos; to disable SCP permissions mechanism for this Content Type..
        /// </summary>
        internal static string ContentType_AvailableOnActionText {
            get {
                return ResourceManager.GetString("ContentType_AvailableOnActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Indicates whether SCP permissions are applied to content type. When content type SCP status is &apos;On&apos;, i.e. content type is &apos;Available&apos;, SCP permissions apply for all SCP controlled list columns. If content type SCP status is sat to &apos;Off&apos;, i.e. content type is &apos;Not available&apos; (but still is attached to list), SCP permissions are not applied and no SCP protection should be noticed..
        /// </summary>
        internal static string ContentType_AvailableOnDesc {
            get {
                return ResourceManager.GetString("ContentType_AvailableOnDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column name.
        /// </summary>
        internal static string ContentTypeAspx_ColumnNameHeader {
            get {
                return ResourceManager.GetString("ContentTypeAspx_ColumnNameHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disallow.
        /// </summary>
        internal static string ContentTypeAspx_DisAllowHeader {
            get {
                return ResourceManager.GetString("ContentTypeAspx_DisAllowHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display.
        /// </summary>
        internal static string ContentTypeAspx_DispHeader {
            get {
                return ResourceManager.GetString("ContentTypeAspx_DispHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string ContentTypeAspx_EditHeader {
            get {
                return ResourceManager.GetString("ContentTypeAspx_EditHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Here you can configurate privileges over this column in this content type. You can specify different permissions for every single content type, as well as for default SharePoint List items..
        /// </summary>
        internal static string ContentTypeAspx_litPageDesc {
            get {
                return ResourceManager.GetString("ContentTypeAspx_litPageDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure SharePoint column permissions for above Content Type..
        /// </summary>
        internal static string ContentTypeAspx_litPageShortDesc {
            get {
                return ResourceManager.GetString("ContentTypeAspx_litPageShortDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCP configuration for selected Content Type.
        /// </summary>
        internal static string ContentTypeAspx_litPageTitle {
            get {
                return ResourceManager.GetString("ContentTypeAspx_litPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to turn off all columns in selected content type?.
        /// </summary>
        internal static string ContentTypeAspx_SetAllConfirm {
            get {
                return ResourceManager.GetString("ContentTypeAspx_SetAllConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set all selected content type columns permissions to &apos;Disallow&apos;. Item will not be visible for users with specific privilages..
        /// </summary>
        internal static string ContentTypeAspx_SetAllDescription {
            get {
                return ResourceManager.GetString("ContentTypeAspx_SetAllDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set All To Disallow.
        /// </summary>
        internal static string ContentTypeAspx_SetAllHeader {
            get {
                return ResourceManager.GetString("ContentTypeAspx_SetAllHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;Applies to&apos; column.
        /// </summary>
        internal static string CreatedInfoField_Title {
            get {
                return ResourceManager.GetString("CreatedInfoField_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCP ContentTypes.
        /// </summary>
        internal static string dpscppro_contenttypes_sitemaptitle {
            get {
                return ResourceManager.GetString("dpscppro_contenttypes_sitemaptitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure SCP.
        /// </summary>
        internal static string dpscppro_settings_sitemaptitle {
            get {
                return ResourceManager.GetString("dpscppro_settings_sitemaptitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content type with specified ID does not exist..
        /// </summary>
        internal static string Exception_ContentTypeIDNotExistMsg {
            get {
                return ResourceManager.GetString("Exception_ContentTypeIDNotExistMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List with given ID does not exist..
        /// </summary>
        internal static string Exception_ListIDNotExistMsg {
            get {
                return ResourceManager.GetString("Exception_ListIDNotExistMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID given in Source parameter is not a correct GUID..
        /// </summary>
        internal static string Exception_ListIDNotGuidMsg {
            get {
                return ResourceManager.GetString("Exception_ListIDNotGuidMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCP iDisallow All.
        /// </summary>
        internal static string FMPeopleEditor_LinkAllShift {
            get {
                return ResourceManager.GetString("FMPeopleEditor_LinkAllShift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy permissions.
        /// </summary>
        internal static string FMPeopleEditor_LinkCopyPermissionsToolTip {
            get {
                return ResourceManager.GetString("FMPeopleEditor_LinkCopyPermissionsToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCP Display All.
        /// </summary>
        internal static string FMPeopleEditor_LinkSetAllText {
            get {
                return ResourceManager.GetString("FMPeopleEditor_LinkSetAllText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set all to &apos;Display&apos; for each user/group.
        /// </summary>
        internal static string FMPeopleEditor_LinkSetAllToolTip {
            get {
                return ResourceManager.GetString("FMPeopleEditor_LinkSetAllToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure SCP Security Level.
        /// </summary>
        internal static string IgnoreSCPLevels_ManageListText {
            get {
                return ResourceManager.GetString("IgnoreSCPLevels_ManageListText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string IgnoreSCPLevels_None {
            get {
                return ResourceManager.GetString("IgnoreSCPLevels_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to all users with &apos;Site Admin&apos; privilege.
        /// </summary>
        internal static string IgnoreSCPLevels_SiteAdminText {
            get {
                return ResourceManager.GetString("IgnoreSCPLevels_SiteAdminText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trial Version is expired, please contract Sysabex WEB to purchase a licence..
        /// </summary>
        internal static string ProductExpired_message {
            get {
                return ResourceManager.GetString("ProductExpired_message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This feature enables users to set security access level for field contents..
        /// </summary>
        internal static string SCPFeature_Desc {
            get {
                return ResourceManager.GetString("SCPFeature_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SharePoint Column Protector Pro.
        /// </summary>
        internal static string SCPFeature_Title {
            get {
                return ResourceManager.GetString("SCPFeature_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to current.
        /// </summary>
        internal static string ViewSelector_NoPermissionsText {
            get {
                return ResourceManager.GetString("ViewSelector_NoPermissionsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Buy license.
        /// </summary>
        internal static string WBAdministration_BuyLicense {
            get {
                return ResourceManager.GetString("WBAdministration_BuyLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click here.
        /// </summary>
        internal static string WBAdministration_BuyLicenseNavigateTo {
            get {
                return ResourceManager.GetString("WBAdministration_BuyLicenseNavigateTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This copy of SCP product is a developer version..
        /// </summary>
        internal static string WBAdministration_LicenseDeveloperVersion {
            get {
                return ResourceManager.GetString("WBAdministration_LicenseDeveloperVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License expired on {0}.
        /// </summary>
        internal static string WBAdministration_LicenseExpired {
            get {
                return ResourceManager.GetString("WBAdministration_LicenseExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your product license is not valid..
        /// </summary>
        internal static string WBAdministration_LicenseNoValid {
            get {
                return ResourceManager.GetString("WBAdministration_LicenseNoValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restart IIS to activate product..
        /// </summary>
        internal static string WBAdministration_LicenseSolveProblem {
            get {
                return ResourceManager.GetString("WBAdministration_LicenseSolveProblem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This copy of SCP product is a trial version, it will expire on {0}.
        /// </summary>
        internal static string WBAdministration_LicenseTrialExpired {
            get {
                return ResourceManager.GetString("WBAdministration_LicenseTrialExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license expiration date will be {0}. Restart IIS to activate product..
        /// </summary>
        internal static string WBAdministration_LicenseWillExpire {
            get {
                return ResourceManager.GetString("WBAdministration_LicenseWillExpire", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
