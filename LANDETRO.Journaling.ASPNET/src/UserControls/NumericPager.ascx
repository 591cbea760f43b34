<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.NumericPager" %>
<asp:Repeater id="rpButtons" runat="server">
<ItemTemplate><asp:LinkButton id="butNav" runat="server" CommandName="Navigate"
 CommandArgument='<%# DataBinder.Eval(Container.DataItem, "Arg") %>'
 Text='<%# DataBinder.Eval(Container.DataItem, "Text") %>'
 Enabled='<%# !(bool)DataBinder.Eval(Container.DataItem, "Selected") %>' /> </ItemTemplate>
</asp:Repeater>
