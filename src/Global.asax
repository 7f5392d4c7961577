<%@ Application Inherits="Web_App_Licensing.MvcApplication" Language="C#" %>
