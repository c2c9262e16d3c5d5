<%@ Application Language="C#" Inherits="GarbeRexNETMvcExample.MvcApplication" %>
