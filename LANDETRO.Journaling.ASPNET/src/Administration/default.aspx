<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration._default" %>
<%@ Register TagPrefix="uc" TagName="Header" Src="../UserControls/Header.ascx" %>
<%@ Register TagPrefix="uc" TagName="AdminTabs" Src="UserControls/AdminTabs.ascx" %>
<html>
<head><title>Mail Archiver - Administration</title><link rel="stylesheet" type="text/css" href="../style.css" /></head>
<body>
<form id="Form1" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<uc:Header id="Header1" runat="server" Title="- Administration" TabName="Administration" ShowTabs="true" />
<uc:AdminTabs id="ctlAdminTabs" runat="server" />
<asp:PlaceHolder id="plhWizardStep" runat="server" />
<p><asp:Label id="txtError" runat="server" CssClass="Error" Visible="False" /><asp:Label id="txtResult" runat="server" Visible="False" /></p>
<asp:Button id="btnOk" runat="server" Text="Save" /> <asp:Button id="btnCancel" runat="server" Text="Cancel" />
</form>
</body>
</html>
