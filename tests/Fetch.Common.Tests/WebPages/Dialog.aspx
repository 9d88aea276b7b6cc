<%@ Page Language="C#" Inherits="Fetch.Common.Tests.DialogPage" %>
<html><body><form id="main" runat="server"></form></body></html>
