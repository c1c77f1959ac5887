<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sysabex.SharePointColumnProtectorPro.Pages.SearchResultsPageDP, Sysabex.SharePointColumnProtectorPro" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="Search" Namespace="Microsoft.SharePoint.Search.Internal.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<body>
  <form id="form1" runat="server">
    <SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" /> <SharePoint:EncodedLiteral ID="EncodedLiteral2" runat="server" />
    <asp:DropDownList ID="SearchScope" runat="server" /> <asp:TextBox ID="SearchString" runat="server" /> <asp:ImageButton ID="ImgGoSearch" runat="server" />
    <asp:PlaceHolder ID="SearchSummary" runat="server" />
    <Search:SearchSummaryWebPart ID="SearchSummaryWebPart1" runat="server" />
    <Search:SearchStatsWebPart ID="SearchStatsWebPart1" runat="server" />
    <Search:SearchPagingWebPart ID="SearchPagingWebPart1" runat="server" />
    <Search:CoreResultsWebPart ID="CoreResultsWebPart1" runat="server" />
    <Search:SearchPagingWebPart ID="SearchPagingWebPart2" runat="server" />
  </form>
</body>
</html>
