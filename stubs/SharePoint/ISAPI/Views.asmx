<%-- Stand-in for SharePoint's stock Views web service directive. --%>
<%@ WebService Language="c#" Class="Microsoft.SharePoint.SoapServer.Views,stssoap" %>