<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.logoff" %>
<html>
<head><title>Mail Archiver - Log off</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">You can close this window now to log off.</asp:Label><br />
<input id="butClose" runat="server" type="button" />
</form>
</body>
</html>
