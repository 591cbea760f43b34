<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.search" %>
<%@ Register TagPrefix="uc" TagName="Header" Src="UserControls/Header.ascx" %>
<%@ Register TagPrefix="uc" TagName="Footer" Src="UserControls/Footer.ascx" %>
<%@ Register TagPrefix="uc" TagName="searchresults" Src="UserControls/searchresults.ascx" %>
<html>
<head><title>Mail Archiver - Search</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<uc:Header id="Header1" runat="server" Title="- Search" TabName="Search" ShowTabs="true" />
<asp:Label id="txtJournalSearch" runat="server">Find archived messages that match:</asp:Label>
<asp:PlaceHolder id="plhClauses" runat="server" />
<p><asp:Button id="btnAddClause" runat="server" Text="More" /> <asp:Button id="btnRemoveClause" runat="server" Text="Fewer" />
<asp:Button id="btnPerformQuery" runat="server" Text="Search" />
<asp:TextBox id="txtEmpty" runat="server" Style="display:none" /></p>
<table id="tblResults" runat="server" visible="false" width="100%"><tr><td>
<asp:Label id="lblError" runat="server" CssClass="Error" />
<asp:Label id="txtResults" runat="server" /> <asp:Label id="txtResultsOverflow" runat="server" Visible="False" />
<uc:searchresults id="ctlResults" runat="server" />
</td></tr></table>
<uc:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
