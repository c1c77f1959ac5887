<%@ Page Language="C#" LinePragmas="false" Inherits="Microsoft.SharePoint.WebPartPages.WebPartPage, Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint's list item forms (DispForm, EditForm, NewForm): the list's form template. --%>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<body>
  <form id="aspnetForm" runat="server">
    <SharePoint:ListFormWebPart ID="ListForm" runat="server" />
  </form>
</body>
</html>
