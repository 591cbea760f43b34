<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.Header" %>
<%@ Register TagPrefix="uc" TagName="PageTabs" Src="PageTabs.ascx" %>
<div class="Heading">Mail Archiver <%= Title %></div>
<uc:PageTabs id="ctlPageTabs" runat="server" />
<asp:HyperLink id="lnkLogOff" runat="server" NavigateUrl="~/logoff.aspx" Visible="False">Log off</asp:HyperLink>
<hr />
