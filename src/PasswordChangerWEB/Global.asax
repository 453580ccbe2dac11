<%@ Application Codebehind="Global.asax.cs" Inherits="PasswordChangerWEB.Global" Language="C#" %>
