<%@ Application Codebehind="Global.asax.cs" Inherits="dalnevo.MvcApplication" Language="C#" %>
