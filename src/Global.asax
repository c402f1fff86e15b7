<%@ Application Codebehind="Global.asax.cs" Inherits="Dorrabex.EvneNo.Web.MvcApplication" Language="C#" %>
