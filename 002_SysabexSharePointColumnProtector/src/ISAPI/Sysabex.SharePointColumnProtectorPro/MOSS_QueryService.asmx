<%@ WebService Language="C#" Class="Sysabex.SharePointColumnProtectorPro.Business.MOSS.QueryService, Sysabex.SharePointColumnProtectorPro" %>
