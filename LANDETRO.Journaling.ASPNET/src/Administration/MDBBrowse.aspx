<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.MDBBrowse" %>
<%@ Register TagPrefix="uc" TagName="FileBrowse" Src="UserControls/FileBrowse.ascx" %>
<html>
<head><title>Choose a file</title><link rel="stylesheet" type="text/css" href="../style.css" /></head>
<body>
<form id="Form2" runat="server">
<lc:StringsProvider id="StringsProvider1" runat="server" />
<asp:Label id="txtHeading" runat="server" CssClass="Heading">Choose the database file</asp:Label>
<uc:FileBrowse id="ctlBrowse" runat="server" />
<p><asp:Label id="txtFile" runat="server">File: </asp:Label><asp:Label id="txtFileName" runat="server" /></p>
<asp:Button id="btnOK" runat="server" Text="OK" /> <asp:Button id="btnCancel" runat="server" Text="Cancel" />
</form>
</body>
</html>
