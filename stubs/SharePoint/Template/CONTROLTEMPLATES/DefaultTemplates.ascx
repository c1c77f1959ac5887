<%@ Control Language="C#" LinePragmas="false" %>
<%-- Stand-in for SharePoint's stock control templates: the list form and the view selector. --%>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<SharePoint:RenderingTemplate ID="ListForm" runat="server">
  <Template>
    <SharePoint:InitContentType runat="server" />
    <SharePoint:ChangeContentType runat="server" />
    <SharePoint:FolderFormFields runat="server" />
    <SharePoint:ListFieldIterator runat="server" />
    <SharePoint:FormComponent TemplateName="AttachmentRows" runat="server" />
    <SharePoint:CreatedModifiedInfo runat="server" />
    <SharePoint:AttachmentButton runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
<SharePoint:RenderingTemplate ID="ViewSelector" runat="server">
  <Template>
    <SharePoint:ViewSelectorMenu runat="server" />
  </Template>
</SharePoint:RenderingTemplate>
