<%@ Application Inherits="MVCSample.MvcApplication" Language="C#" %>
