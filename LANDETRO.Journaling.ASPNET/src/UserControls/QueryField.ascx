<%@ Control Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Journaling.ASPNET.UserControls.QueryField" %>
<lc:StringsProvider id="StringsProvider1" runat="server" />
<div>
<asp:DropDownList id="dropBooleanOperator" runat="server" Visible="<%# DisplayBoolean %>" />
<asp:DropDownList id="dropField" runat="server" AutoPostBack="True" />
<asp:DropDownList id="dropComparisonOperator" runat="server" />
<asp:DropDownList id="dropValue" runat="server" Visible="False" />
<asp:TextBox id="txtValue" runat="server" Columns="30" />
<a id="lnkCalendar" runat="server" href="#" visible="false"><img src="images/calendar.gif" alt="Calendar" border="0" /></a>
</div>
