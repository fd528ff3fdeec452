<%@ Application Codebehind="Global.asax.cs" Inherits="SelveVik.WebApiApplication" Language="C#" %>
