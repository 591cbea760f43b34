<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.Exchange" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">Exchange</asp:Label>
<p><asp:Label id="txtNewStore" runat="server">Exchange locations in the directory:</asp:Label>
<asp:DropDownList id="lstFolders" runat="server" Visible="False" /><asp:Button id="butAddFolder" runat="server" Visible="False" /></p>
<asp:DataGrid id="lstRcpts" runat="server" AutoGenerateColumns="False" DataKeyField="StoreName" CellPadding="2">
<HeaderStyle CssClass="GridHeader" />
<Columns>
<asp:BoundColumn DataField="StoreName" HeaderText="Location" />
<asp:BoundColumn DataField="ServerName" HeaderText="Server" />
<asp:BoundColumn DataField="Email" HeaderText="Journal mailbox" />
<asp:TemplateColumn>
<HeaderTemplate><asp:ImageButton id="butRefresh" runat="server" CommandName="Refresh" ImageUrl="~/images/reset.gif" AlternateText="Refresh" /></HeaderTemplate>
<ItemTemplate><asp:LinkButton id="butMonitor" runat="server" CommandName="Monitor" /></ItemTemplate>
</asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Label id="txtError" runat="server" CssClass="Error" />
