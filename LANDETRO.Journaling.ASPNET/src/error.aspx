<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.error" %>
<html>
<head><title>Mail Archiver - Error</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">Mail Archiver</asp:Label><br />
<asp:Label id="txtError" runat="server" CssClass="Error" />
</form>
</body>
</html>
