<%@ Page Language="C#" LinePragmas="false" Inherits="Microsoft.SharePoint.WebPartPages.WebPartPage, Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint's list view page (AllItems): the list's view with its toolbar. --%>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<html>
<body>
  <form id="aspnetForm" runat="server">
    <WebPartPages:ListViewWebPart ID="ListView" runat="server" />
  </form>
</body>
</html>
