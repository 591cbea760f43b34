<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.attachment" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
