<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.ErrorMessage" %>
<asp:Label id="txtError" runat="server" CssClass="Error" />
