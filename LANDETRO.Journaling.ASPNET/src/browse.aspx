<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.browse" %>
<%@ Register TagPrefix="uc" TagName="Header" Src="UserControls/Header.ascx" %>
<%@ Register TagPrefix="uc" TagName="Footer" Src="UserControls/Footer.ascx" %>
<%@ Register TagPrefix="uc" TagName="Conversations" Src="UserControls/Conversations.ascx" %>
<html>
<head><title>Mail Archiver - Browse</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<uc:Header id="Header1" runat="server" Title="- Browse" TabName="Browse" ShowTabs="true" />
<asp:Label id="txtBadBrowser" runat="server" CssClass="Error">This viewer was made for Internet Explorer 5.5 or later; other browsers may show it differently.<br /></asp:Label>
<asp:Panel id="pnlAdmin" runat="server">
<asp:Label id="txtAdminPrompt" runat="server">View the mail of </asp:Label>
<asp:DropDownList id="ddlAccounts" runat="server" AutoPostBack="True" />
</asp:Panel>
<asp:Panel id="pnlOther" runat="server">
<asp:Label id="txtWelcome" runat="server">Signed in as </asp:Label><asp:Label id="txtUser" runat="server" />
<asp:LinkButton id="butLoginChange" runat="server">Sign in as another user</asp:LinkButton>
</asp:Panel>
<p><asp:Label id="txtBrowsing" runat="server">Browsing </asp:Label><asp:Label id="txtBrowsingFor" runat="server">the mail of: </asp:Label><asp:Label id="txtEmails" runat="server" />
<asp:LinkButton id="lnkReset" runat="server">Refresh</asp:LinkButton></p>
<asp:Panel id="pnlEmails" runat="server">
<asp:Label id="txtFilter" runat="server">Archived messages by address:</asp:Label>
<asp:DataGrid id="dgEmails" runat="server" DataSource="<%# EmailsView %>" AutoGenerateColumns="False" CellPadding="2">
<HeaderStyle CssClass="GridHeader" />
<Columns>
<asp:BoundColumn DataField="Email" HeaderText="Address" />
<asp:BoundColumn DataField="Count" HeaderText="Messages" />
</Columns>
</asp:DataGrid>
</asp:Panel>
<uc:Conversations id="ctlThreads" runat="server" />
<uc:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
