<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.message" %>
<%@ Register TagPrefix="uc" TagName="Header" Src="UserControls/Header.ascx" %>
<%@ Register TagPrefix="uc" TagName="Footer" Src="UserControls/Footer.ascx" %>
<%@ Register TagPrefix="uc" TagName="MessageHeader" Src="UserControls/MessageHeader.ascx" %>
<%@ Register TagPrefix="uc" TagName="InternetHeaders" Src="UserControls/InternetHeaders.ascx" %>
<%@ Register TagPrefix="uc" TagName="MessageBody" Src="UserControls/MessageBody.ascx" %>
<%@ Register TagPrefix="uc" TagName="Conversations" Src="UserControls/Conversations.ascx" %>
<html>
<head><title>Mail Archiver - Message</title><link rel="stylesheet" type="text/css" href="style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<uc:Header id="Header1" runat="server" Title="- Message" ShowTabs="true" />
<asp:Label id="txtError" runat="server" CssClass="Error" Visible="False" />
<uc:MessageHeader id="ctlMsgHeaders" runat="server" />
<uc:InternetHeaders id="ctlInetHeaders" runat="server" Visible="False" />
<uc:MessageBody id="ctlMsgBody" runat="server" />
<uc:Conversations id="ctlThreads" runat="server" ShowSingleThread="true" />
<uc:Footer id="Footer1" runat="server" />
</form>
</body>
</html>
