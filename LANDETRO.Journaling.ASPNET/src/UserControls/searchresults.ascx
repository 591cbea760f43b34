<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.searchresults" %>
<%@ Register TagPrefix="uc" TagName="NumericPager" Src="NumericPager.ascx" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<table id="tblOptions" runat="server"><tr><td><asp:Label id="txtSortInstructions" runat="server">Click a column heading to sort by it; click it again to reverse the order.</asp:Label></td></tr></table>
<asp:DataGrid id="dgResults" runat="server" DataSource="<%# MessagesView %>" AutoGenerateColumns="False" AllowSorting="True"
 AllowPaging="True" AllowCustomPaging="True" ShowFooter="True" PageSize="10" Width="100%" CellPadding="2">
<HeaderStyle CssClass="GridHeader" />
<PagerStyle Visible="False" />
<Columns>
<asp:TemplateColumn HeaderText="Subject" SortExpression="subject">
<ItemTemplate><a href='message.aspx?ID=<%# DataBinder.Eval(Container.DataItem, "ID") %>'><%# HttpUtility.HtmlEncode(Convert.ToString(DataBinder.Eval(Container.DataItem, "Subject"))) %></a></ItemTemplate>
<FooterTemplate><uc:NumericPager id="ctlPager" runat="server" PageCount="<%# dgResults.PageCount %>" CurrentPage="<%# dgResults.CurrentPageIndex %>" /></FooterTemplate>
</asp:TemplateColumn>
<asp:BoundColumn DataField="From" HeaderText="From" SortExpression="[From]" />
<asp:BoundColumn DataField="EmailRecipients" HeaderText="To" />
<asp:BoundColumn DataField="DT" HeaderText="Date" SortExpression="[DT]" DataFormatString="{0:g}" />
<asp:BoundColumn DataField="Size" HeaderText="Size" SortExpression="[size]" />
</Columns>
</asp:DataGrid>
