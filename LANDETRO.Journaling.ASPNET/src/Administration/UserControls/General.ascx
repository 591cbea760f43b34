<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.General" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">General</asp:Label>
<p><asp:Label id="txtType" runat="server">Archive the mail that is:</asp:Label><asp:Label id="txtOptions" runat="server" /><br />
<asp:CheckBox id="checkInbound" runat="server" AutoPostBack="True" Text="inbound" /> <asp:CheckBox id="checkInboundAtt" runat="server" AutoPostBack="True" Text="with attachments" /><br />
<asp:CheckBox id="checkOutbound" runat="server" AutoPostBack="True" Text="outbound" /> <asp:CheckBox id="checkOutboundAtt" runat="server" AutoPostBack="True" Text="with attachments" /><br />
<asp:CheckBox id="checkInternal" runat="server" AutoPostBack="True" Text="internal" /> <asp:CheckBox id="checkInternalAtt" runat="server" AutoPostBack="True" Text="with attachments" /><br />
<asp:CheckBox id="checkCompress" runat="server" Text="Compress attachments" /></p>
<p><asp:Label id="txtOther" runat="server">Other settings</asp:Label><br />
<asp:Label id="txtEmail" runat="server">Administrator e-mail: </asp:Label><asp:TextBox id="txtAdminEmail" runat="server" Columns="40" /><br />
<asp:Label id="txtAccessGroup" runat="server">Full access to every mailbox: </asp:Label><asp:Label id="txtGroup" runat="server">group </asp:Label>
<asp:DropDownList id="ddlGroups" runat="server" />
<asp:ImageButton id="butReset" runat="server" ImageUrl="~/images/reset.gif" AlternateText="Refresh" /></p>
<asp:Panel id="pnlError" runat="server" Visible="False"><asp:Label id="txtError" runat="server" CssClass="Error" /></asp:Panel>
