<%@ Application Inherits="DDBS_Server.MvcApplication" Language="C#" %>
