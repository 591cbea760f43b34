<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.AdminTabs" %>
<asp:DataList id="lstTabs" runat="server" RepeatDirection="Horizontal">
<ItemTemplate><asp:LinkButton id="lnkAdminTab" runat="server" CommandName="Select" Text='<%# Container.DataItem %>' /></ItemTemplate>
</asp:DataList>
