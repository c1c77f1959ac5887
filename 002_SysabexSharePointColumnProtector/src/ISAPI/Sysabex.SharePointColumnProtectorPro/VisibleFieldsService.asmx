<%@ WebService Language="C#" Class="Sysabex.SharePointColumnProtectorPro.WebServices.SCPService, Sysabex.SharePointColumnProtectorPro" %>
