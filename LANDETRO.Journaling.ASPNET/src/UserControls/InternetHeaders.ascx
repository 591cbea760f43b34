<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.InternetHeaders" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:LinkButton id="butShowHeaders" runat="server">Show internet headers</asp:LinkButton>
<asp:Panel id="pnlHeaders" runat="server" Visible="False">
<asp:Label id="txtInetHeaders" runat="server">Internet headers:</asp:Label>
<pre><asp:Label id="txtHeadersText" runat="server" Text='<%# HttpUtility.HtmlEncode(HeadersText) %>' /></pre>
</asp:Panel>
