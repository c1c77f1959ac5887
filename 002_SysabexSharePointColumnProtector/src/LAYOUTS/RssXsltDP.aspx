<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sysabex.SharePointColumnProtectorPro.Pages.RssXsltDP, Sysabex.SharePointColumnProtectorPro" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html id="HtmlRootTag" runat="server">
<head><SharePoint:CssLink ID="Csslink1" runat="server" /></head>
<body>
  <asp:Label ID="ContentFrameTitle" runat="server" />
  <asp:Label ID="ContentFrameDescription" runat="server" />
  <SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" /> <asp:Label ID="LastModified" runat="server" />
  <SharePoint:EncodedLiteral ID="EncodedLiteral2" runat="server" /> <SharePoint:EncodedLiteral ID="EncodedLiteral3" runat="server" />
</body>
</html>
