<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sysabex.Utilities.Licensing.LicenseManagement.DPFileDownload, Sysabex.Utilities.Licensing.LicenseManagement" %>
<html>
<head><title>Product key</title></head>
<body>
  <form id="form1" runat="server">
    <asp:Label ID="lblErrorMessage" runat="server" />
  </form>
</body>
</html>
