<%@ Page Language="C#" Inherits="Sysabex.Utilities.Licensing.LicenseManagement.DPManageCals, Sysabex.Utilities.Licensing.LicenseManagement" %>
<html>
<head><title>CAL management</title></head>
<body>
  <form id="form1" runat="server">
    <h2><asp:Literal ID="litProductName" runat="server" /></h2>
    <asp:PlaceHolder ID="phError" runat="server" Visible="false">
      <asp:Literal ID="litError" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phMain" runat="server">
      <table>
        <tr><td>Users: <asp:Literal ID="litActualUsers" runat="server" /></td><td id="tdCalExceeded" runat="server"></td></tr>
        <tr>
          <td><asp:ListBox ID="listBoxCurrentUsers" runat="server" SelectionMode="Multiple" /></td>
          <td><asp:Button ID="btnRight" runat="server" Text="&gt;" /><br /><asp:Button ID="btnLeft" runat="server" Text="&lt;" /></td>
          <td><asp:ListBox ID="listBoxUsersToRemove" runat="server" SelectionMode="Multiple" /></td>
        </tr>
        <tr><td id="tdCantRemoveUsers" runat="server"><asp:Label ID="lblCantRemoveUsers" runat="server" /></td></tr>
      </table>
      <asp:Button ID="btnRemoveUsers" runat="server" Text="Remove users" />
    </asp:PlaceHolder>
  </form>
</body>
</html>
