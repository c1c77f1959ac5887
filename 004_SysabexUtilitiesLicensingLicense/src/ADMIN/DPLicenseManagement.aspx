<%@ Page Language="C#" Inherits="Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseManagement, Sysabex.Utilities.Licensing.LicenseManagement" %>
<html>
<head>
  <title>License management</title>
  <script type="text/javascript">
    function doNothing() { }
    function show(id, visible) { var e = document.getElementById(id); if (e) { e.style.display = visible ? "" : "none"; } }
    function uploadLicense(productID, linkID) { show("pnUploadLicense_" + productID, true); }
    function calcelUploadLicense(productID, linkID) { show("pnUploadLicense_" + productID, false); }
    function cancelChangeBuyID(productID, linkID) { show("pnChangeBuyID_" + productID, false); show("pnDisplayBuyID_" + productID, true); }
    function verifyDigit(e) { var c = e.which || e.keyCode; return c < 32 || (c >= 48 && c <= 57); }
  </script>
</head>
<body>
  <form id="form1" runat="server" enctype="multipart/form-data">
    <asp:Label ID="lblErrorMessageTop" runat="server" />
    <asp:PlaceHolder ID="phProducts" runat="server" />
    <table id="tabProducts" runat="server"></table>
    <asp:PlaceHolder ID="phBottomTetx" runat="server" />
    <asp:Label ID="lblErrorMessageBottom" runat="server" />
  </form>
</body>
</html>
