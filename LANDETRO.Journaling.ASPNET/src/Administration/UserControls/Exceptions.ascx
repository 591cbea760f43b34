<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.Exceptions" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">Exceptions</asp:Label>
<p><asp:CheckBox id="checkExceptions" runat="server" AutoPostBack="True" Text="Do not archive the mail of these addresses" /></p>
<asp:Panel id="groupExceptions" runat="server">
<asp:Label id="txtNewAddress" runat="server">Address: </asp:Label><asp:TextBox id="txtAddress" runat="server" Columns="40" />
<asp:Button id="butAddException" runat="server" Text="Add" />
<asp:Label id="txtError" runat="server" CssClass="Error" Visible="False" />
<asp:DataGrid id="lstExceptions" runat="server" AutoGenerateColumns="False" DataKeyField="Address" CellPadding="2">
<HeaderStyle CssClass="GridHeader" />
<Columns>
<asp:BoundColumn DataField="Address" HeaderText="Address" />
<asp:ButtonColumn CommandName="Delete" Text="Delete" />
</Columns>
</asp:DataGrid>
</asp:Panel>
