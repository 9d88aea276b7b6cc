<%@ Page Language="C#" Inherits="Fetch.Common.Tests.AjaxCallerPage" %>
