<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sysabex.SharePointColumnProtectorPro.Pages.ContentType, Sysabex.SharePointColumnProtectorPro" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SCP" TagName="ColumnPermissionItem" Src="~/_layouts/Sysabex.SharePointColumnProtectorPro/UserControls/ColumnPermissionItem.ascx" %>
<html>
<head><title><SharePoint:EncodedLiteral ID="litPageTopTitle" runat="server" /></title></head>
<body>
  <form id="form1" runat="server">
    <h1><SharePoint:EncodedLiteral ID="litPageTitle" runat="server" /></h1>
    <p><SharePoint:EncodedLiteral ID="litPageShortDesc" runat="server" /></p>
    <h2><SharePoint:EncodedLiteral ID="litPageSectionTitle" runat="server" /></h2>
    <p><SharePoint:EncodedLiteral ID="litPageDesc" runat="server" /></p>
    <asp:HiddenField ID="hidEditorClientIDItems" runat="server" />
    <asp:HiddenField ID="hidDisplayClientIDItems" runat="server" />
    <asp:HiddenField ID="hidDenyClientIDItems" runat="server" />
    <table>
      <asp:Repeater ID="repColumns" runat="server">
        <HeaderTemplate><SCP:ColumnPermissionItem ID="ColumnPermissionItemHeader" runat="server" Mode="Header" /></HeaderTemplate>
        <ItemTemplate><SCP:ColumnPermissionItem ID="ColumnPermissionItem" runat="server" Mode="Item" /></ItemTemplate>
        <AlternatingItemTemplate><SCP:ColumnPermissionItem ID="ColumnPermissionAlternatingItem" runat="server" Mode="AlternatingItem" /></AlternatingItemTemplate>
      </asp:Repeater>
    </table>
    <asp:Button ID="btnOk" runat="server" Text="OK" OnClick="BtnOk_Click" />
  </form>
</body>
</html>
