<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.MessageHeader" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<table cellpadding="2">
<tr><td><asp:Label id="txtFromHeader" runat="server">From:</asp:Label></td>
<td><asp:HyperLink id="hlFrom" runat="server" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(MessageView[0]["From"])) %>' NavigateUrl='<%# "mailto:" + MessageView[0]["From"] %>' /></td></tr>
<tr><td><asp:Label id="txtToHeader" runat="server">To:</asp:Label></td>
<td><asp:HyperLink id="hlTo" runat="server" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(MessageView[0]["To"])) %>' NavigateUrl='<%# "mailto:" + MessageView[0]["To"] %>' /></td></tr>
<tr><td><asp:Label id="txtCCHeader" runat="server">CC:</asp:Label></td>
<td><asp:HyperLink id="hlCC" runat="server" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(MessageView[0]["CC"])) %>' NavigateUrl='<%# "mailto:" + MessageView[0]["CC"] %>' /></td></tr>
<tr><td><asp:Label id="txtDateHeader" runat="server">Date:</asp:Label></td>
<td><asp:Label id="txtDate" runat="server" Text='<%# String.Format("{0:f}", MessageView[0]["DT"]) %>' /></td></tr>
<tr><td><asp:Label id="txtSubjectHeader" runat="server">Subject:</asp:Label></td>
<td><asp:Label id="txtSubject" runat="server" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(MessageView[0]["Subject"])) %>' /></td></tr>
<tr><td valign="top"><asp:Label id="txtAttachmentsHeader" runat="server">Attachments:</asp:Label></td>
<td><asp:DataList id="dlAttachments" runat="server" DataSource="<%# AttachmentsView %>" RepeatDirection="Horizontal">
<ItemTemplate><a href='attachment.aspx?ID=<%# DataBinder.Eval(Container.DataItem, "ID") %>&amp;AID=<%# DataBinder.Eval(Container.DataItem, "AttID") %>'><%# HttpUtility.HtmlEncode(Convert.ToString(DataBinder.Eval(Container.DataItem, "FileName"))) %></a> (<%# DataBinder.Eval(Container.DataItem, "Size") %> bytes)</ItemTemplate>
</asp:DataList></td></tr>
</table>
<asp:Label id="txtHeaders" runat="server" />
