<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.body" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
