<%@ Page Language="C#" Inherits="Fetch.Common.Tests.ToolsPage" %>
<html><body><form id="main" runat="server"></form></body></html>
