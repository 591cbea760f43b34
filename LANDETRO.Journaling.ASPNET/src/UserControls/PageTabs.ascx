<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.PageTabs" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<table width="100%" cellspacing="0"><tr>
<td><asp:DataList id="lstTabs" runat="server" RepeatDirection="Horizontal">
<ItemTemplate><asp:HyperLink id="lnkTab" runat="server" /></ItemTemplate></asp:DataList></td>
<td align="right"><asp:DataList id="lstRightTabs" runat="server" RepeatDirection="Horizontal">
<ItemTemplate><asp:HyperLink id="lnkRightTab" runat="server" /></ItemTemplate></asp:DataList></td>
</tr></table>
