<%@ Control Language="C#" AutoEventWireup="true" Inherits="Sysabex.SharePointColumnProtectorPro.UserControls.ColumnPermissionItem, Sysabex.SharePointColumnProtectorPro" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SCP" Namespace="Sysabex.SharePointColumnProtectorPro.WebControls" Assembly="Sysabex.SharePointColumnProtectorPro" %>
<asp:HiddenField ID="hidColumnId" runat="server" />
<asp:HiddenField ID="hidMode" runat="server" />
<asp:HiddenField ID="hidReadOnly" runat="server" />
<asp:PlaceHolder ID="phHeader" runat="server">
  <tr><td colspan="4"><SharePoint:EncodedLiteral ID="litSetAllHeader" runat="server" /> <SharePoint:EncodedLiteral ID="litSetAllHeaderDescription" runat="server" /></td></tr>
  <tr>
    <td><SharePoint:EncodedLiteral ID="litColumnNameHeader" runat="server" /></td>
    <td><asp:PlaceHolder ID="phEditHeader" runat="server"><SharePoint:EncodedLiteral ID="litEditHeader" runat="server" /><SCP:FMPeopleEditor ID="perAllowEditHeader" runat="server" ShowHeader="true" /></asp:PlaceHolder></td>
    <td><SharePoint:EncodedLiteral ID="litDispHeader" runat="server" /><SCP:FMPeopleEditor ID="perAllowDispHeader" runat="server" ShowHeader="true" /></td>
    <td><SharePoint:EncodedLiteral ID="litDisAllowHeader" runat="server" /><SCP:FMPeopleEditor ID="perDisAllowHeader" runat="server" ShowHeader="true" /></td>
  </tr>
  <tr><td></td><td><SharePoint:EncodedLiteral ID="litEditBottomHeader" runat="server" /></td><td><SharePoint:EncodedLiteral ID="litDispBottomHeader" runat="server" /></td><td><SharePoint:EncodedLiteral ID="litDisAllowBottomHeader" runat="server" /></td></tr>
  <asp:Panel ID="Panel3" runat="server" Visible="false"><SharePoint:EncodedLiteral ID="EncodedLiteral8" runat="server" /><SCP:FMPeopleEditor ID="FMPeopleEditor3" runat="server" /><SharePoint:EncodedLiteral ID="EncodedLiteral9" runat="server" /></asp:Panel>
</asp:PlaceHolder>
<asp:PlaceHolder ID="phItem" runat="server">
  <tr>
    <td><SharePoint:EncodedLiteral ID="litColumnName" runat="server" /></td>
    <td><asp:PlaceHolder ID="phEditItem" runat="server"><SCP:FMPeopleEditor ID="perAllowEdit" runat="server" /></asp:PlaceHolder></td>
    <td><SCP:FMPeopleEditor ID="perAllowDisp" runat="server" /></td>
    <td><asp:Panel ID="Panel1" runat="server"><SCP:FMPeopleEditor ID="perDisAllow" runat="server" /></asp:Panel></td>
  </tr>
</asp:PlaceHolder>
<asp:PlaceHolder ID="phAlternatingItem" runat="server">
  <tr>
    <td><SharePoint:EncodedLiteral ID="litAlternatingColumnName" runat="server" /></td>
    <td><asp:PlaceHolder ID="phEditAlternatingItem" runat="server"><SCP:FMPeopleEditor ID="perAlternatingAllowEdit" runat="server" /></asp:PlaceHolder></td>
    <td><SCP:FMPeopleEditor ID="perAlternatingAllowDisp" runat="server" /></td>
    <td><asp:Panel ID="Panel2" runat="server"><SCP:FMPeopleEditor ID="perAlternatingDisAllow" runat="server" /></asp:Panel></td>
  </tr>
</asp:PlaceHolder>
