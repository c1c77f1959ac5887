<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sysabex.SharePointColumnProtectorPro.Pages.Admin, Sysabex.SharePointColumnProtectorPro" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><SharePoint:EncodedLiteral ID="litPageTopTitle" runat="server" /></title></head>
<body>
  <form id="form1" runat="server" enctype="multipart/form-data">
    <h1><SharePoint:EncodedLiteral ID="litPageTitle" runat="server" /></h1>
    <asp:Label ID="litPageShortDesc" runat="server" />
    <asp:Table ID="tblSCPLicense" runat="server" Visible="false">
      <asp:TableRow ID="tblRowLicenseInfo" runat="server" Visible="false"><asp:TableCell><asp:HyperLink ID="lnkLicenseBuy" runat="server" /></asp:TableCell></asp:TableRow>
      <asp:TableRow ID="tblRowDeveloperVersion" runat="server" Visible="false"><asp:TableCell><asp:Label ID="lblDeveloperVersion" runat="server" /></asp:TableCell></asp:TableRow>
      <asp:TableRow ID="tblRowLicenseExpire" runat="server" Visible="false"><asp:TableCell><asp:Label ID="lblLicenseWillExpire" runat="server" /></asp:TableCell></asp:TableRow>
      <asp:TableRow ID="tblSolveProblem" runat="server" Visible="false"><asp:TableCell><asp:Label ID="lblSolveProblem" runat="server" /></asp:TableCell></asp:TableRow>
    </asp:Table>
    <asp:Label ID="errorMsg" runat="server" ClientIDMode="Static" />
    <div id="divUploadFile" style="display:none">
      <input type="file" id="btnFileUpload" runat="server" />
      <asp:Button ID="BtnLoadSettings" runat="server" Text="Load" OnClick="BtnLoadSettings_Click" />
    </div>
    <div id="divProgress" style="display:none">...</div>
    <div id="ifSaveFile"></div>
    <h2><SharePoint:EncodedLiteral ID="litPageSectionTitle" runat="server" /></h2>
    <p><SharePoint:EncodedLiteral ID="litPageDesc" runat="server" /></p>
    <SharePoint:SPGridView ID="sgvContentTypeList" runat="server" AutoGenerateColumns="false" OnRowCommand="sgvContentTypeList_OnRowCommand" OnRowDataBound="sgvContentTypeList_OnRowDataBound">
      <Columns>
        <asp:TemplateField>
          <ItemTemplate><asp:HyperLink ID="lnkContentType" runat="server" Text='<%# Eval("Name") %>' NavigateUrl='<%# GetNavigateUrl((string)Eval("Id")) %>' /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField>
          <ItemTemplate><asp:LinkButton ID="lbnSwitch" runat="server" CommandName="SwitchPermissions" CommandArgument='<%# Eval("Id") %>' Text='<%# Eval("AvailableActionText") %>' ToolTip='<%# Eval("AvailableDesc") %>' /></ItemTemplate>
        </asp:TemplateField>
      </Columns>
    </SharePoint:SPGridView>
    <asp:LinkButton ID="lbnTurnOnAll" runat="server" CommandArgument="True" OnClick="lbnTurnAll_Click" />
    <asp:LinkButton ID="lbnTurnOffAll" runat="server" CommandArgument="False" OnClick="lbnTurnAll_Click" />
    <h2><SharePoint:EncodedLiteral ID="litIgnoreSCPSectionTitle" runat="server" /></h2>
    <p><SharePoint:EncodedLiteral ID="litIgnoreSCPSectionDesc" runat="server" /></p>
    <asp:RadioButtonList ID="rblIgnoreSCPSettings" runat="server">
      <asp:ListItem Value="ManageList" />
      <asp:ListItem Value="SiteAdmin" />
      <asp:ListItem Value="None" />
    </asp:RadioButtonList>
    <asp:Button ID="BtnIgnoreSCPLevel" runat="server" Text="Save" OnClick="BtnIgnoreSCPLevel_Click" />
    <a href="javascript:UploadFile(true,true)">Load settings</a>
    <a href="javascript:SaveData()">Save settings</a>
    <asp:LinkButton ID="BtnClearSettings" runat="server" OnClick="BtnClearSettings_Click" />
    <asp:LinkButton ID="BtnResetSettings" runat="server" OnClick="BtnResetSettings_Click" />
    <asp:Button ID="BtnOk" runat="server" Text="OK" OnClick="BtnOk_Click" />
  </form>
</body>
</html>
