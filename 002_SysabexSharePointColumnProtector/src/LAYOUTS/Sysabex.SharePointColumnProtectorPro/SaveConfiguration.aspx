<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sysabex.SharePointColumnProtectorPro.Pages.SaveConfiguration, Sysabex.SharePointColumnProtectorPro" %>
