<%-- Stand-in for WorkBox's administration web service. --%>
<%@ WebService Language="C#" Class="WorkBoxAdministration.WBAdministration, WorkBoxAdministration.Standin" %>
