<%@ Application Codebehind="Global.asax.cs" Inherits="QuadeVan.MvcApplication" Language="C#" %>
