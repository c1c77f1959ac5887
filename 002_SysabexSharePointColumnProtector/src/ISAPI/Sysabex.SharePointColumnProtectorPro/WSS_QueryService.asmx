<%@ WebService Language="C#" Class="Sysabex.SharePointColumnProtectorPro.Business.WSS.QueryService, Sysabex.SharePointColumnProtectorPro" %>
