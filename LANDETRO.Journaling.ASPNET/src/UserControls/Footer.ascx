<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.Footer" %>
<hr /><div>LANDETRO Mail Archiver</div>
