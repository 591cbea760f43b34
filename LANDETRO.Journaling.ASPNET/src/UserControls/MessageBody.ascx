<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.MessageBody" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Panel id="pnlSMIME" runat="server" Visible="False">
<asp:Image id="imgEncrypted" runat="server" ImageUrl="~/images/encrypted.gif" Visible="False" /><asp:Label id="txtEncrypted" runat="server" Visible="False">This message is encrypted. </asp:Label>
<asp:Image id="imgSigned" runat="server" ImageUrl="~/images/signed.gif" Visible="False" /><asp:Label id="txtSigned" runat="server" Visible="False">This message is signed.</asp:Label>
</asp:Panel>
<asp:Panel id="pnlBody" runat="server">
<asp:Label id="txtBody" runat="server" />
<iframe src='body.aspx?ID=<%# MessageID %>' width="100%" height="300" frameborder="1"></iframe>
</asp:Panel>
