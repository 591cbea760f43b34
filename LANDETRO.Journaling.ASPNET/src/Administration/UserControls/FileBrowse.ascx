<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.Administration.UserControls.FileBrowse" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<tree:TreeView id="tvFiles" runat="server" />
