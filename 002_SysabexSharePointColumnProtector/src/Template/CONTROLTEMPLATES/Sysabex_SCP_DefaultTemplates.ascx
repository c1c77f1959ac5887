<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SCP" Namespace="Sysabex.SharePointColumnProtectorPro.WebControls" Assembly="Sysabex.SharePointColumnProtectorPro" %>
<SharePoint:RenderingTemplate ID="ListForm" runat="server">
  <Template>
    <SCP:DPInitContentType runat="server" />
    <SCP:DPChangeContentType runat="server" />
    <SCP:DPFolderFormFields runat="server" />
    <SCP:ListFormIterator runat="server" />
    <SCP:DPFormComponent TemplateName="AttachmentRows" runat="server" />
    <SCP:DPCreatedModifiedInfo runat="server" />
    <SCP:AttachmentsButton runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="DocumentLibraryFormCore" runat="server">
  <Template>
    <SCP:DPInitContentType runat="server" />
    <SCP:DPChangeContentType runat="server" />
    <SCP:ListFormIterator runat="server" />
    <SCP:DPCreatedModifiedInfo runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="FileFormFields" runat="server">
  <Template>
    <SCP:ListFormIterator runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="ViewSelector" runat="server">
  <Template>
    <SCP:ViewSelector runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
