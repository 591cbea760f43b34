<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.calendar" %>
<html>
<head><title>Choose a date</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Calendar id="Calendar1" runat="server" />
</form>
</body>
</html>
