<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.accounts" %>
<%@ Register TagPrefix="uc" TagName="Header" Src="UserControls/Header.ascx" %>
<%@ Register TagPrefix="uc" TagName="Footer" Src="UserControls/Footer.ascx" %>
<html>
<head><title>Mail Archiver - Accounts</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<uc:Header id="Header1" runat="server" Title="- Accounts" TabName="ListAccounts" ShowTabs="true" />
<asp:Label id="txtAccounts" runat="server">Archived mail by account</asp:Label>
<asp:ImageButton id="butReset" runat="server" ImageUrl="~/images/reset.gif" AlternateText="Refresh" />
<asp:Label id="lblError" runat="server" CssClass="Error" />
<asp:DataGrid id="dgUsers" runat="server" AutoGenerateColumns="False" CellPadding="2">
<HeaderStyle CssClass="GridHeader" />
<Columns>
<asp:BoundColumn DataField="Name" HeaderText="Name" />
<asp:BoundColumn DataField="Account" HeaderText="Account" />
<asp:BoundColumn DataField="Email" HeaderText="E-mail" />
<asp:BoundColumn DataField="MailCount" HeaderText="Archived messages" />
</Columns>
</asp:DataGrid>
<uc:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
