<%-- Stand-in for SharePoint's stock Lists web service directive. --%>
<%@ WebService Language="c#" Class="Microsoft.SharePoint.SoapServer.Lists,stssoap" %>