<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.Database" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">Database</asp:Label>
<p><asp:Label id="txtDBSettings" runat="server">The journal database</asp:Label><br />
<asp:Label id="txtDBType" runat="server">Type: </asp:Label>
<asp:DropDownList id="lstDbType" runat="server" AutoPostBack="True">
<asp:ListItem Value="0">Microsoft Access</asp:ListItem>
<asp:ListItem Value="1">Microsoft SQL Server</asp:ListItem>
</asp:DropDownList></p>
<asp:Panel id="panelAccess" runat="server">
<asp:Label id="txtFile" runat="server">Database file: </asp:Label><asp:TextBox id="textMDBFile" runat="server" Columns="50" />
<input id="butBrowse" runat="server" type="button" />
<asp:Button id="butTest" runat="server" Text="Test" /> <asp:Button id="butCreateFile" runat="server" Text="Create file" Visible="False" />
</asp:Panel>
<asp:Panel id="panelSQL" runat="server">
<table>
<tr><td><asp:Label id="txtServer" runat="server">Server: </asp:Label></td>
<td><asp:TextBox id="txtSQLServer" runat="server" /><asp:DropDownList id="lstSQLServers" runat="server" AutoPostBack="True" Visible="False" />
<asp:Button id="butServerList" runat="server" Text="V" /></td></tr>
<tr><td><asp:Label id="txtUser" runat="server">User: </asp:Label></td><td><asp:TextBox id="textSQLUser" runat="server" /></td></tr>
<tr><td><asp:Label id="txtPassword" runat="server">Password: </asp:Label></td><td><asp:TextBox id="textSQLPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td><asp:Label id="txtDatabase" runat="server">Database: </asp:Label></td>
<td><asp:TextBox id="txtSQLDatabase" runat="server" /><asp:DropDownList id="lstSQLDatabases" runat="server" AutoPostBack="True" />
<asp:Button id="butDBList" runat="server" Text="V" />
<asp:ImageButton id="butReset" runat="server" ImageUrl='<%# ResolveUrl("~/images/reset.gif") %>' AlternateText="Refresh" /></td></tr>
</table>
<asp:Button id="butTestSQL" runat="server" Text="Test" />
</asp:Panel>
<asp:Panel id="panelTest" runat="server" Visible="False">
<asp:Label id="txtResults" runat="server">Result: </asp:Label><asp:Label id="txtTestResult" runat="server" /><br />
<asp:Button id="butUpgradeSchema" runat="server" Text="Upgrade tables" Visible="False" />
<asp:Button id="butDeleteTables" runat="server" Text="Delete tables" Visible="False" />
</asp:Panel>
