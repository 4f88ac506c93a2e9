<%@ Application Inherits="Gallerel.LogApiHost.WebApiApplication" Language="C#" %>
