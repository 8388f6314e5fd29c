<%@ Application Codebehind="Global.asax.cs" Inherits="BRARENEX.Rush.Api.WebApiApplication" Language="C#" %>
