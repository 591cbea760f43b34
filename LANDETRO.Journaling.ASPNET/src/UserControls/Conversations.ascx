<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.Conversations" %>
<%@ Register TagPrefix="uc" TagName="NumericPager" Src="NumericPager.ascx" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:DataGrid id="dgThreads" runat="server" DataSource="<%# ThreadsView %>" DataKeyField="ThreadID"
 AutoGenerateColumns="False" AllowPaging="True" AllowCustomPaging="True" ShowFooter="True" PageSize="10" Width="100%" CellPadding="2">
<HeaderStyle CssClass="GridHeader" />
<PagerStyle Visible="False" />
<Columns>
<asp:TemplateColumn>
<HeaderTemplate>Conversation <asp:ImageButton id="butRefresh" runat="server" CommandName="Refresh" ImageUrl="~/images/reset.gif" AlternateText="Refresh" /></HeaderTemplate>
<ItemTemplate><asp:LinkButton id="lnkTopic" runat="server" CommandName="Edit" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(DataBinder.Eval(Container.DataItem, "Topic"))) %>' /></ItemTemplate>
<EditItemTemplate><asp:LinkButton id="lnkTopicEdit" runat="server" CommandName="Cancel" Text='<%# HttpUtility.HtmlEncode(Convert.ToString(DataBinder.Eval(Container.DataItem, "Topic"))) %>' />
<tree:TreeView id="tvMessages" runat="server" Width="100%" /></EditItemTemplate>
<FooterTemplate><uc:NumericPager id="ctlPager" runat="server" PageCount="<%# dgThreads.PageCount %>" CurrentPage="<%# dgThreads.CurrentPageIndex %>" /></FooterTemplate>
</asp:TemplateColumn>
<asp:BoundColumn DataField="Count" HeaderText="Messages" ReadOnly="True" />
<asp:BoundColumn DataField="LastDate" HeaderText="Last message" DataFormatString="{0:g}" ReadOnly="True" />
</Columns>
</asp:DataGrid>
