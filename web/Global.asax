<%@ Application Language="C#" Inherits="VALRELIO.Runtime.WebUI.Listeners.VALRELIOWebApplication" %>
