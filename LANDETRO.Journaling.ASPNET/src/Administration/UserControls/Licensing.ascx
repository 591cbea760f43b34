<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.Licensing" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">Licensing</asp:Label>
<p><asp:Label id="txtLicensing" runat="server">Licence</asp:Label></p>
<table>
<tr><td><asp:Label id="txtKey" runat="server">Licence key: </asp:Label></td><td><asp:TextBox id="txtLicKey" runat="server" Columns="40" /> <asp:Button id="butTestKey" runat="server" Text="Test" /></td></tr>
<tr><td><asp:Label id="txtStatus" runat="server">Status: </asp:Label></td><td><asp:Label id="txtLicStatus" runat="server" /></td></tr>
<tr><td><asp:Label id="txtMailboxes" runat="server">Licensed: </asp:Label></td><td><asp:Label id="txtLicMailboxes" runat="server" /></td></tr>
<tr><td><asp:Label id="txtCurrent" runat="server">Counted: </asp:Label></td><td><asp:Label id="txtLicCurrent" runat="server" /></td></tr>
</table>
<p><asp:Label id="txtVersioning" runat="server">Product</asp:Label><br />
<asp:Label id="txtVersion" runat="server">Version: </asp:Label><asp:Label id="txtProdVersion" runat="server" /><br />
<asp:Label id="txtBuild" runat="server">Build: </asp:Label><asp:Label id="txtProdBuild" runat="server" /></p>
