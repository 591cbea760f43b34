<%@ Application Inherits="SolbeVo.Global" %>
