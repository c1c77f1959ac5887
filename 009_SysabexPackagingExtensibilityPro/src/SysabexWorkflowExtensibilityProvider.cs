/*
 * Deploys and exports workflows through a SOAP administration service hosted under the site URL,
 * using NTLM credentials taken from the client context. Extract asks the service for a generated
 * solution template and for every workflow of a given solution. It saves the solution XML and each
 * workflow's XAML into the template's file connector and records their paths in this provider's
 * handler configuration. Provision reads that configuration and resolves a solution id, either
 * from the configuration or by deploying the saved solution by name. For each workflow it then
 * creates a list workflow, matches its XAML and deploys it. GetBinding supplies the same channel
 * settings to both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using Sysabex.Packaging.Common;
using Sysabex.Packaging.Common.Classes;
using Sysabex.Packaging.ExtensibilityProviders.CSOM.WBAdministration;
using Sysabex.WorkBox.Utilities.WBInterface;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core;
using OfficeDevPnP.Core.Diagnostics;
using OfficeDevPnP.Core.Framework.Provisioning.Extensibility;
using OfficeDevPnP.Core.Framework.Provisioning.Model;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers;
using OfficeDevPnP.Core.Framework.Provisioning.ObjectHandlers.TokenDefinitions;
using OfficeDevPnP.Core.Utilities;
using UrlUtility = OfficeDevPnP.Core.Utilities.UrlUtility;
using XmlUtility = Sysabex.Packaging.Common.XmlUtility;

namespace Sysabex.Packaging.ExtensibilityProviders.CSOM
{
    public class SysabexWorkflowExtensibilityProvider : IProvisioningExtensibilityHandler, IProvisioningExtensibilityTokenProvider
    {
        #region fields

        /// <summary>
        /// Appended to ctx.Url, so the service is addressed relative to the site being provisioned
        /// or extracted.
        /// </summary>
        private const string WBAdministrationEndPoint = @"/_layouts/15/Sysabex.WorkBox/WBAdministration.asmx";

        #endregion

        #region private methods
        /// <summary>
        /// Sends NTLM credentials over the transport without message security. It allows messages
        /// and buffers up to 20,000,000 bytes for solution and XAML payloads and waits up to five
        /// minutes for each send and receive.
        /// </summary>
        private BasicHttpBinding GetBinding()
        {
           var result= new BasicHttpBinding()
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.TransportCredentialOnly,
                    Transport =
                    {
                        ClientCredentialType = HttpClientCredentialType.Ntlm,
                        ProxyCredentialType = HttpProxyCredentialType.Ntlm
                    }
                },
                MaxReceivedMessageSize = 20000000,
                MaxBufferSize = 20000000,
                MaxBufferPoolSize = 20000000,
                SendTimeout = new TimeSpan(0, 5, 0),
                ReceiveTimeout = new TimeSpan(0, 5, 0)
            };
            return result;

        }
        #endregion

        #region IProvisionHandler
        /// <summary>
        /// This provider contributes no tokens.
        /// </summary>
        public IEnumerable<TokenDefinition> GetTokens(ClientContext ctx, ProvisioningTemplate template, string configurationData)
        {
            return new List<TokenDefinition>();
        }

        public void Provision(ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateApplyingInformation applyingInformation, TokenParser tokenParser, PnPMonitoredScope scope, string configurationData)
        {
            scope.LogDebug("Sysabex Workflow provision");

            // An empty configuration only produces a warning; unlike Extract, Provision does not
            // throw here.
            if (string.IsNullOrWhiteSpace(configurationData))
            {
                scope.LogWarning("No configuration provided, provision is skiped.");
                return;
            }

            var provisioningConfig = DeployerUtility.DeserializeProviderConfig<SysabexWorkflowsProviderConfig>(configurationData);

            var binding = GetBinding();
            var endpointAddress = new EndpointAddress(UrlUtility.Combine(ctx.Url, WBAdministrationEndPoint));
            // Falls back to the process's default network credentials when the context has none.
            // Either value must be a NetworkCredential for the casts below; otherwise the cast
            // throws and the outer catch logs it.
            var credentials = ctx.Credentials ?? CredentialCache.DefaultNetworkCredentials;

            try
            {
                var wbAdministrationCtx = new WBAdministrationSoapClient(binding, endpointAddress);
                wbAdministrationCtx.ClientCredentials.Windows.AllowedImpersonationLevel =
                    System.Security.Principal.TokenImpersonationLevel.Impersonation;

                wbAdministrationCtx.ClientCredentials.Windows.ClientCredential = (NetworkCredential)credentials;
                // Mono's HTTP channel takes the NTLM account from the user name credentials.
                wbAdministrationCtx.ClientCredentials.UserName.UserName = ((NetworkCredential)credentials).UserName;

                var main = provisioningConfig.PackageSolutionTemplate;

                // Read up front, though its content is only sent to the service when the solution
                // has to be deployed by name.
                string solutionContent = template.Connector.GetFile(main.Src);

                Guid solutionGuid;

                // A configured SolutionGuid takes precedence. Otherwise the saved solution is
                // deployed under its Name and the id returned by the service is used. With
                // neither, no workflow is provisioned.
                if (provisioningConfig.PackageSolutionTemplate.SolutionGuid != Guid.Empty)
                    solutionGuid = provisioningConfig.PackageSolutionTemplate.SolutionGuid;
                else if (!string.IsNullOrEmpty(provisioningConfig.PackageSolutionTemplate.Name))
                {
                    solutionGuid = wbAdministrationCtx.DeploySolution(solutionContent, main.Name);
                }
                else
                {
                    scope.LogWarning("Configuration provided has no SolutionId or SolutionName, provision is skiped.");
                    return;
                }


                // Each workflow goes through CreateListWorkflow, MatchXaml and DeployWorkflow in
                // that order. A false Result at any step stops that workflow before the next step.
                foreach (var provisioningConfigWorkflow in provisioningConfig.Workflows)
                {
                    try
                    {
                        var workflowXAML = template.Connector.GetFile(provisioningConfigWorkflow.Src);

                        // The list workflow is bound to ListName and to the solution id chosen
                        // above.
                        var deploymentInfo = wbAdministrationCtx.CreateListWorkflow(provisioningConfigWorkflow.Name, string.Empty, provisioningConfigWorkflow.ListName, solutionGuid);

                        if (!deploymentInfo.Result)
                            throw new PackagingException("CreateListWorkflow: {0}", deploymentInfo.Message);

                        deploymentInfo = wbAdministrationCtx.MatchXaml(provisioningConfigWorkflow.Name, workflowXAML);

                        if (!deploymentInfo.Result)
                            throw new PackagingException("MatchXaml: {0}", deploymentInfo.Message);

                        deploymentInfo = wbAdministrationCtx.DeployWorkflow(provisioningConfigWorkflow.Name);

                        if (!deploymentInfo.Result)
                            throw new PackagingException("DeployWorkflow: {0}", deploymentInfo.Message);


                    }
                    catch (PackagingException ex)
                    {
                        // Only PackagingException, raised here for a false Result, is handled per
                        // workflow. Any other exception, such as a SOAP fault, leaves the loop,
                        // and the remaining workflows are not processed.
                        scope.LogWarning(ex, "SysabexWorkflowExtensibilityProvider. Some error occured: {0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception text and not rethrown, so Provision
                // returns normally.
                scope.LogError(ex, "SysabexWorkflowExtensibilityProvider. Some error occured: {0}", ex.ToString());
            }
        }

        public ProvisioningTemplate Extract(ClientContext ctx, ProvisioningTemplate template, ProvisioningTemplateCreationInformation creationInformation, PnPMonitoredScope scope, string configurationData)
        {
            scope.LogDebug("Sysabex Workflow extract");

            // Unlike Provision, Extract refuses to run without configuration.
            if (string.IsNullOrWhiteSpace(configurationData))
            {
                throw new ArgumentException("Please provide configuration!", nameof(configurationData));
            }

            Guid solutionId = Guid.Empty;
            string solutionTemplateId = string.Empty;
            string solutionName = string.Empty;

            // Fixed name of the exported solution file inside the template's file connector;
            // Provision reads it back through PackageSolutionTemplate.Src.
            string solutionFileName = "template.solution.xml";

            try
            {
                // configurationData is parsed into key/value parameters. SolutionId and
                // SolutionTemplateId are required, and SolutionName is optional.
                var xmlParameters =
                    SysabexWorkflowConfigurationParser.Parse(configurationData);

                // new Guid throws FormatException for a malformed value; like the argument checks
                // below, that exception is logged and rethrown by the outer catch.
                if (xmlParameters.ContainsKey("SolutionId"))
                    solutionId = new Guid(xmlParameters["SolutionId"].ToString().Trim());

                if (xmlParameters.ContainsKey("SolutionTemplateId"))
                    solutionTemplateId = xmlParameters["SolutionTemplateId"].ToString().Trim();
                if (xmlParameters.ContainsKey("SolutionName"))
                    solutionName = xmlParameters["SolutionName"].ToString().Trim();

                if (solutionId == Guid.Empty)
                    throw new ArgumentException("Configuration has no correct 'SolutionId' parameter",
                        nameof(configurationData));

                if (string.IsNullOrEmpty(solutionTemplateId))
                    throw new ArgumentException("Configuration has no correct 'SolutionTemplateId' parameter",
                        nameof(configurationData));

                var endpointAddress = new EndpointAddress(UrlUtility.Combine(ctx.Url, WBAdministrationEndPoint));
                var credentials = ctx.Credentials ?? CredentialCache.DefaultNetworkCredentials;

                var config = new SysabexWorkflowsProviderConfig();

                var binding = GetBinding();

                var wbAdministrationCtx = new WBAdministrationSoapClient(binding, endpointAddress);
                wbAdministrationCtx.ClientCredentials.Windows.AllowedImpersonationLevel =
                    System.Security.Principal.TokenImpersonationLevel.Impersonation;
                wbAdministrationCtx.ClientCredentials.Windows.ClientCredential = (NetworkCredential)credentials;
                // Mono's HTTP channel takes the NTLM account from the user name credentials.
                wbAdministrationCtx.ClientCredentials.UserName.UserName = ((NetworkCredential)credentials).UserName;

            
                // The service builds the solution template XML for the given solution and template
                // ids; it is saved as UTF-8.
                var customiseSolutionXml = wbAdministrationCtx.GenerateSolutionTemplate(solutionId, solutionTemplateId);

                // Export Solution
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(customiseSolutionXml)))
                {
                    creationInformation.FileConnector.SaveFileStream(solutionFileName, stream);
                }

                config.PackageSolutionTemplate = new PackageSolutionTemplateConfig
                {
                    Src = solutionFileName,
                    IsLicensable = false
                };


                // A name lets Provision fall back to deploying the solution by name. Without one,
                // the id is stored as the "{parameter:SolutionId}" placeholder string.
                if (!string.IsNullOrEmpty(solutionName))
                {
                    config.PackageSolutionTemplate.Name = solutionName;
                }
                else
                {
                    config.PackageSolutionTemplate.SolutionId = "{parameter:SolutionId}";
                }


                //获取workflow定义
                var workflowDefinitionInfos = wbAdministrationCtx.GetWorkflowsForSolution(solutionId);

                // With no workflows the method returns early: the solution file has already been
                // saved, but no handler entry is added to the template.
                if (!workflowDefinitionInfos.Any())
                {
                    scope.LogInfo("Solution '{0}' has no workflows", solutionId);

                    

                    return template;
                }

                foreach (var workflowDefinitionInfo in workflowDefinitionInfos)
                {
                    try
                    {
                        scope.LogInfo("Get workflow definition: {0}", workflowDefinitionInfo.Name);

                        //获取工作流
                        var definitionInfo = wbAdministrationCtx.GetWorkflowDefinition(workflowDefinitionInfo.Name);

                        // Each XAML goes into a folder named after the workflow, with a file of
                        // the same name. For example, "Approval" becomes "Approval\Approval" on
                        // Windows. This same path is handed to AddWorkflow.
                        var xamlFileName = System.IO.Path.Combine(workflowDefinitionInfo.Name, workflowDefinitionInfo.Name);

                        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(definitionInfo.Content)))
                        {
                            creationInformation.FileConnector.SaveFileStream(xamlFileName, stream);
                        }

                        config.AddWorkflow(workflowDefinitionInfo.Name, workflowDefinitionInfo.ListTitle, workflowDefinitionInfo.WorkflowType,xamlFileName);
                    }
                    catch (Exception ex)
                    {
                        // A workflow that fails to export is logged and left out of the
                        // configuration, and the rest are still exported.
                        scope.LogError(ex, "SysabexWorkflowExtensibilityProvider GetWorkflowDefinition error: {0}", ex.ToString());
                    }
                }

                Type myType = typeof(SysabexWorkflowExtensibilityProvider);

                var configurationXml = XmlUtility.SerializeObject(config);

                // The handler entry names this class, so the same configuration reaches Provision
                // when the template is applied.
                template.ExtensibilityHandlers.Add(new ExtensibilityHandler()
                {
                    Type = myType.FullName,
                    Assembly = myType.Assembly.FullName,
                    Enabled = true,
                    Configuration = configurationXml
                });

                return template;
            }
            catch (Exception ex)
            {
                scope.LogError(ex, "SysabexWorkflowExtensibilityProvider error: {0}", ex.ToString());
                // Extract failures are rethrown after logging, unlike Provision, which only logs
                // them.
                throw;
            }
        }

       
        #endregion
       
    }
}
