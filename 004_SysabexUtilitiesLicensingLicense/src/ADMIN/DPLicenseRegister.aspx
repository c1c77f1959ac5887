<%@ Page Language="C#" Inherits="Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseRegister, Sysabex.Utilities.Licensing.LicenseManagement" %>
<html>
<head><title>Online activation</title></head>
<body>
  <form id="form1" runat="server">
    <h2><asp:Literal ID="litProductName" runat="server" /></h2>
    <div id="divLogin" runat="server">
      Login: <asp:TextBox ID="tbxLogin" runat="server" />
      Password: <asp:TextBox ID="tbxPassword" runat="server" TextMode="Password" />
      <asp:Button ID="btnLogin" runat="server" Text="Log in" />
      <asp:Label ID="lblLoginError" runat="server" />
    </div>
    <asp:HiddenField ID="hdnPswd" runat="server" />
    <asp:Literal ID="litProducts" runat="server" />
    <div id="divMethod" runat="server" visible="false">
      <asp:LinkButton ID="lnkUpdate" runat="server" Text="Update the license" />
      <asp:LinkButton ID="lnkRegister" runat="server" Text="Register a new license" />
    </div>
    <div id="divRegister" runat="server" visible="false">
      <div id="divLicenses" runat="server">
        <asp:ListBox ID="listLicense" runat="server" />
        License name: <asp:TextBox ID="tbxLicenseName" runat="server" />
        <asp:Button ID="btnRegister" runat="server" Text="Register" />
      </div>
      <div id="divNoLicenses" runat="server" visible="false">No orders to register.</div>
    </div>
    <asp:Label ID="lblError" runat="server" />
    <asp:Label ID="lblConfirm" runat="server" />
    <asp:HyperLink ID="hprBack" runat="server" NavigateUrl="DPLicenseManagement.aspx" Text="Back" />
  </form>
</body>
</html>
