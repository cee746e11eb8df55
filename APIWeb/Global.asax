<%@ Application Codebehind="Global.asax.cs" Inherits="API.Web.WebApiApplication" Language="C#" %>
