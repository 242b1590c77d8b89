<%@ Application Codebehind="src/MvcApplication.cs" Inherits="WelroMex.MvcApplication" Language="C#" %>
