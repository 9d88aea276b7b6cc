<%@ Page Language="C#" Inherits="Fetch.Common.Tests.ViewStatePage" %>
<html><body><form id="main" runat="server"></form></body></html>
