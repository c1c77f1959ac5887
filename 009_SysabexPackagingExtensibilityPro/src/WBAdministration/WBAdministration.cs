namespace Sysabex.Packaging.ExtensibilityProviders.CSOM.WBAdministration {
    using Sysabex.Packaging.ExtensibilityProviders.CSOM;
    using Sysabex.WorkBox.Utilities.WBInterface;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/", ConfigurationName="WBAdministration.WBAdministrationSoap")]
    public interface WBAdministrationSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateListWorkflow", ReplyAction="*")]
        CreateListWorkflowResponse CreateListWorkflow(CreateListWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateListWorkflow", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateListWorkflowResponse> CreateListWorkflowAsync(CreateListWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateSiteWorkflow", ReplyAction="*")]
        CreateSiteWorkflowResponse CreateSiteWorkflow(CreateSiteWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateSiteWorkflow", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateSiteWorkflowResponse> CreateSiteWorkflowAsync(CreateSiteWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateReusableWorkflow", ReplyAction="*")]
        CreateReusableWorkflowResponse CreateReusableWorkflow(CreateReusableWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateReusableWorkflow", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateReusableWorkflowResponse> CreateReusableWorkflowAsync(CreateReusableWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateGlobalReusableWorkflow", ReplyAction="*")]
        CreateGlobalReusableWorkflowResponse CreateGlobalReusableWorkflow(CreateGlobalReusableWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/CreateGlobalReusableWorkflow", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateGlobalReusableWorkflowResponse> CreateGlobalReusableWorkflowAsync(CreateGlobalReusableWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/MatchXaml", ReplyAction="*")]
        MatchXamlResponse MatchXaml(MatchXamlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/MatchXaml", ReplyAction="*")]
        System.Threading.Tasks.Task<MatchXamlResponse> MatchXamlAsync(MatchXamlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/DeployWorkflow", ReplyAction="*")]
        DeployWorkflowResponse DeployWorkflow(DeployWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/DeployWorkflow", ReplyAction="*")]
        System.Threading.Tasks.Task<DeployWorkflowResponse> DeployWorkflowAsync(DeployWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/GenerateSolutionTemplate", ReplyAction="*")]
        GenerateSolutionTemplateResponse GenerateSolutionTemplate(GenerateSolutionTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/GenerateSolutionTemplate", ReplyAction="*")]
        System.Threading.Tasks.Task<GenerateSolutionTemplateResponse> GenerateSolutionTemplateAsync(GenerateSolutionTemplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/DeploySolution", ReplyAction="*")]
        DeploySolutionResponse DeploySolution(DeploySolutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/DeploySolution", ReplyAction="*")]
        System.Threading.Tasks.Task<DeploySolutionResponse> DeploySolutionAsync(DeploySolutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/RemoveSolution", ReplyAction="*")]
        RemoveSolutionResponse RemoveSolution(RemoveSolutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/RemoveSolution", ReplyAction="*")]
        System.Threading.Tasks.Task<RemoveSolutionResponse> RemoveSolutionAsync(RemoveSolutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/GetWorkflowsForSolution", ReplyAction="*")]
        GetWorkflowsForSolutionResponse GetWorkflowsForSolution(GetWorkflowsForSolutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/GetWorkflowsForSolution", ReplyAction="*")]
        System.Threading.Tasks.Task<GetWorkflowsForSolutionResponse> GetWorkflowsForSolutionAsync(GetWorkflowsForSolutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/GetWorkflowDefinition", ReplyAction="*")]
        GetWorkflowDefinitionResponse GetWorkflowDefinition(GetWorkflowDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/wbadministrationinterface/GetWorkflowDefinition", ReplyAction="*")]
        System.Threading.Tasks.Task<GetWorkflowDefinitionResponse> GetWorkflowDefinitionAsync(GetWorkflowDefinitionRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WBAdministrationSoapClient : System.ServiceModel.ClientBase<WBAdministrationSoap>, WBAdministrationSoap {

        public WBAdministrationSoapClient() {
        }
        
        public WBAdministrationSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WBAdministrationSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WBAdministrationSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WBAdministrationSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateListWorkflowResponse WBAdministrationSoap.CreateListWorkflow(CreateListWorkflowRequest request) {
            return base.Channel.CreateListWorkflow(request);
        }

        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateListWorkflow(string workflowName, string description, string list, System.Guid solutionId) {
            CreateListWorkflowRequest inValue = new CreateListWorkflowRequest();
            inValue.Body = new CreateListWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.list = list;
            inValue.Body.solutionId = solutionId;
            CreateListWorkflowResponse retVal = ((WBAdministrationSoap)(this)).CreateListWorkflow(inValue);
            return retVal.Body.CreateListWorkflowResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateListWorkflowResponse> WBAdministrationSoap.CreateListWorkflowAsync(CreateListWorkflowRequest request) {
            return base.Channel.CreateListWorkflowAsync(request);
        }

        public System.Threading.Tasks.Task<CreateListWorkflowResponse> CreateListWorkflowAsync(string workflowName, string description, string list, System.Guid solutionId) {
            CreateListWorkflowRequest inValue = new CreateListWorkflowRequest();
            inValue.Body = new CreateListWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.list = list;
            inValue.Body.solutionId = solutionId;
            return ((WBAdministrationSoap)(this)).CreateListWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateSiteWorkflowResponse WBAdministrationSoap.CreateSiteWorkflow(CreateSiteWorkflowRequest request) {
            return base.Channel.CreateSiteWorkflow(request);
        }

        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateSiteWorkflow(string workflowName, string description, System.Guid solutionId) {
            CreateSiteWorkflowRequest inValue = new CreateSiteWorkflowRequest();
            inValue.Body = new CreateSiteWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.solutionId = solutionId;
            CreateSiteWorkflowResponse retVal = ((WBAdministrationSoap)(this)).CreateSiteWorkflow(inValue);
            return retVal.Body.CreateSiteWorkflowResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateSiteWorkflowResponse> WBAdministrationSoap.CreateSiteWorkflowAsync(CreateSiteWorkflowRequest request) {
            return base.Channel.CreateSiteWorkflowAsync(request);
        }

        public System.Threading.Tasks.Task<CreateSiteWorkflowResponse> CreateSiteWorkflowAsync(string workflowName, string description, System.Guid solutionId) {
            CreateSiteWorkflowRequest inValue = new CreateSiteWorkflowRequest();
            inValue.Body = new CreateSiteWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.solutionId = solutionId;
            return ((WBAdministrationSoap)(this)).CreateSiteWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateReusableWorkflowResponse WBAdministrationSoap.CreateReusableWorkflow(CreateReusableWorkflowRequest request) {
            return base.Channel.CreateReusableWorkflow(request);
        }

        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateReusableWorkflow(string workflowName, string description, string contentTypeId, System.Guid solutionId) {
            CreateReusableWorkflowRequest inValue = new CreateReusableWorkflowRequest();
            inValue.Body = new CreateReusableWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.contentTypeId = contentTypeId;
            inValue.Body.solutionId = solutionId;
            CreateReusableWorkflowResponse retVal = ((WBAdministrationSoap)(this)).CreateReusableWorkflow(inValue);
            return retVal.Body.CreateReusableWorkflowResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateReusableWorkflowResponse> WBAdministrationSoap.CreateReusableWorkflowAsync(CreateReusableWorkflowRequest request) {
            return base.Channel.CreateReusableWorkflowAsync(request);
        }

        public System.Threading.Tasks.Task<CreateReusableWorkflowResponse> CreateReusableWorkflowAsync(string workflowName, string description, string contentTypeId, System.Guid solutionId) {
            CreateReusableWorkflowRequest inValue = new CreateReusableWorkflowRequest();
            inValue.Body = new CreateReusableWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.contentTypeId = contentTypeId;
            inValue.Body.solutionId = solutionId;
            return ((WBAdministrationSoap)(this)).CreateReusableWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateGlobalReusableWorkflowResponse WBAdministrationSoap.CreateGlobalReusableWorkflow(CreateGlobalReusableWorkflowRequest request) {
            return base.Channel.CreateGlobalReusableWorkflow(request);
        }

        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateGlobalReusableWorkflow(string workflowName, string description, string contentTypeId, System.Guid solutionId) {
            CreateGlobalReusableWorkflowRequest inValue = new CreateGlobalReusableWorkflowRequest();
            inValue.Body = new CreateGlobalReusableWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.contentTypeId = contentTypeId;
            inValue.Body.solutionId = solutionId;
            CreateGlobalReusableWorkflowResponse retVal = ((WBAdministrationSoap)(this)).CreateGlobalReusableWorkflow(inValue);
            return retVal.Body.CreateGlobalReusableWorkflowResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateGlobalReusableWorkflowResponse> WBAdministrationSoap.CreateGlobalReusableWorkflowAsync(CreateGlobalReusableWorkflowRequest request) {
            return base.Channel.CreateGlobalReusableWorkflowAsync(request);
        }

        public System.Threading.Tasks.Task<CreateGlobalReusableWorkflowResponse> CreateGlobalReusableWorkflowAsync(string workflowName, string description, string contentTypeId, System.Guid solutionId) {
            CreateGlobalReusableWorkflowRequest inValue = new CreateGlobalReusableWorkflowRequest();
            inValue.Body = new CreateGlobalReusableWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.description = description;
            inValue.Body.contentTypeId = contentTypeId;
            inValue.Body.solutionId = solutionId;
            return ((WBAdministrationSoap)(this)).CreateGlobalReusableWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MatchXamlResponse WBAdministrationSoap.MatchXaml(MatchXamlRequest request) {
            return base.Channel.MatchXaml(request);
        }

        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo MatchXaml(string workflowName, string xaml) {
            MatchXamlRequest inValue = new MatchXamlRequest();
            inValue.Body = new MatchXamlRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.xaml = xaml;
            MatchXamlResponse retVal = ((WBAdministrationSoap)(this)).MatchXaml(inValue);
            return retVal.Body.MatchXamlResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MatchXamlResponse> WBAdministrationSoap.MatchXamlAsync(MatchXamlRequest request) {
            return base.Channel.MatchXamlAsync(request);
        }

        public System.Threading.Tasks.Task<MatchXamlResponse> MatchXamlAsync(string workflowName, string xaml) {
            MatchXamlRequest inValue = new MatchXamlRequest();
            inValue.Body = new MatchXamlRequestBody();
            inValue.Body.workflowName = workflowName;
            inValue.Body.xaml = xaml;
            return ((WBAdministrationSoap)(this)).MatchXamlAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeployWorkflowResponse WBAdministrationSoap.DeployWorkflow(DeployWorkflowRequest request) {
            return base.Channel.DeployWorkflow(request);
        }
        
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo DeployWorkflow(string workflowName) {
            DeployWorkflowRequest inValue = new DeployWorkflowRequest();
            inValue.Body = new DeployWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            DeployWorkflowResponse retVal = ((WBAdministrationSoap)(this)).DeployWorkflow(inValue);
            return retVal.Body.DeployWorkflowResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeployWorkflowResponse> WBAdministrationSoap.DeployWorkflowAsync(DeployWorkflowRequest request) {
            return base.Channel.DeployWorkflowAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeployWorkflowResponse> DeployWorkflowAsync(string workflowName) {
            DeployWorkflowRequest inValue = new DeployWorkflowRequest();
            inValue.Body = new DeployWorkflowRequestBody();
            inValue.Body.workflowName = workflowName;
            return ((WBAdministrationSoap)(this)).DeployWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GenerateSolutionTemplateResponse WBAdministrationSoap.GenerateSolutionTemplate(GenerateSolutionTemplateRequest request) {
            return base.Channel.GenerateSolutionTemplate(request);
        }
        
        public string GenerateSolutionTemplate(System.Guid solutionId, string solutionTemplateId) {
            GenerateSolutionTemplateRequest inValue = new GenerateSolutionTemplateRequest();
            inValue.Body = new GenerateSolutionTemplateRequestBody();
            inValue.Body.solutionId = solutionId;
            inValue.Body.solutionTemplateId = solutionTemplateId;
            GenerateSolutionTemplateResponse retVal = ((WBAdministrationSoap)(this)).GenerateSolutionTemplate(inValue);
            return retVal.Body.GenerateSolutionTemplateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GenerateSolutionTemplateResponse> WBAdministrationSoap.GenerateSolutionTemplateAsync(GenerateSolutionTemplateRequest request) {
            return base.Channel.GenerateSolutionTemplateAsync(request);
        }
        
        public System.Threading.Tasks.Task<GenerateSolutionTemplateResponse> GenerateSolutionTemplateAsync(System.Guid solutionId, string solutionTemplateId) {
            GenerateSolutionTemplateRequest inValue = new GenerateSolutionTemplateRequest();
            inValue.Body = new GenerateSolutionTemplateRequestBody();
            inValue.Body.solutionId = solutionId;
            inValue.Body.solutionTemplateId = solutionTemplateId;
            return ((WBAdministrationSoap)(this)).GenerateSolutionTemplateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeploySolutionResponse WBAdministrationSoap.DeploySolution(DeploySolutionRequest request) {
            return base.Channel.DeploySolution(request);
        }
        
        public System.Guid DeploySolution(string solutionTemplate, string solutionName) {
            DeploySolutionRequest inValue = new DeploySolutionRequest();
            inValue.Body = new DeploySolutionRequestBody();
            inValue.Body.solutionTemplate = solutionTemplate;
            inValue.Body.solutionName = solutionName;
            DeploySolutionResponse retVal = ((WBAdministrationSoap)(this)).DeploySolution(inValue);
            return retVal.Body.DeploySolutionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeploySolutionResponse> WBAdministrationSoap.DeploySolutionAsync(DeploySolutionRequest request) {
            return base.Channel.DeploySolutionAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeploySolutionResponse> DeploySolutionAsync(string solutionTemplate, string solutionName) {
            DeploySolutionRequest inValue = new DeploySolutionRequest();
            inValue.Body = new DeploySolutionRequestBody();
            inValue.Body.solutionTemplate = solutionTemplate;
            inValue.Body.solutionName = solutionName;
            return ((WBAdministrationSoap)(this)).DeploySolutionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RemoveSolutionResponse WBAdministrationSoap.RemoveSolution(RemoveSolutionRequest request) {
            return base.Channel.RemoveSolution(request);
        }
        
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo RemoveSolution(System.Guid solutionId) {
            RemoveSolutionRequest inValue = new RemoveSolutionRequest();
            inValue.Body = new RemoveSolutionRequestBody();
            inValue.Body.solutionId = solutionId;
            RemoveSolutionResponse retVal = ((WBAdministrationSoap)(this)).RemoveSolution(inValue);
            return retVal.Body.RemoveSolutionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RemoveSolutionResponse> WBAdministrationSoap.RemoveSolutionAsync(RemoveSolutionRequest request) {
            return base.Channel.RemoveSolutionAsync(request);
        }
        
        public System.Threading.Tasks.Task<RemoveSolutionResponse> RemoveSolutionAsync(System.Guid solutionId) {
            RemoveSolutionRequest inValue = new RemoveSolutionRequest();
            inValue.Body = new RemoveSolutionRequestBody();
            inValue.Body.solutionId = solutionId;
            return ((WBAdministrationSoap)(this)).RemoveSolutionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkflowsForSolutionResponse WBAdministrationSoap.GetWorkflowsForSolution(GetWorkflowsForSolutionRequest request) {
            return base.Channel.GetWorkflowsForSolution(request);
        }
        
        public Sysabex.WorkBox.Utilities.WBInterface.WBWorkflowDefinitionShortInfoCollection GetWorkflowsForSolution(System.Guid solutionId) {
            GetWorkflowsForSolutionRequest inValue = new GetWorkflowsForSolutionRequest();
            inValue.Body = new GetWorkflowsForSolutionRequestBody();
            inValue.Body.solutionId = solutionId;
            GetWorkflowsForSolutionResponse retVal = ((WBAdministrationSoap)(this)).GetWorkflowsForSolution(inValue);
            return retVal.Body.GetWorkflowsForSolutionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkflowsForSolutionResponse> WBAdministrationSoap.GetWorkflowsForSolutionAsync(GetWorkflowsForSolutionRequest request) {
            return base.Channel.GetWorkflowsForSolutionAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetWorkflowsForSolutionResponse> GetWorkflowsForSolutionAsync(System.Guid solutionId) {
            GetWorkflowsForSolutionRequest inValue = new GetWorkflowsForSolutionRequest();
            inValue.Body = new GetWorkflowsForSolutionRequestBody();
            inValue.Body.solutionId = solutionId;
            return ((WBAdministrationSoap)(this)).GetWorkflowsForSolutionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkflowDefinitionResponse WBAdministrationSoap.GetWorkflowDefinition(GetWorkflowDefinitionRequest request) {
            return base.Channel.GetWorkflowDefinition(request);
        }
        
        public Sysabex.WorkBox.Utilities.WBInterface.WBWorkflowDefinitionInfo GetWorkflowDefinition(string title) {
            GetWorkflowDefinitionRequest inValue = new GetWorkflowDefinitionRequest();
            inValue.Body = new GetWorkflowDefinitionRequestBody();
            inValue.Body.title = title;
            GetWorkflowDefinitionResponse retVal = ((WBAdministrationSoap)(this)).GetWorkflowDefinition(inValue);
            return retVal.Body.GetWorkflowDefinitionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkflowDefinitionResponse> WBAdministrationSoap.GetWorkflowDefinitionAsync(GetWorkflowDefinitionRequest request) {
            return base.Channel.GetWorkflowDefinitionAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetWorkflowDefinitionResponse> GetWorkflowDefinitionAsync(string title) {
            GetWorkflowDefinitionRequest inValue = new GetWorkflowDefinitionRequest();
            inValue.Body = new GetWorkflowDefinitionRequestBody();
            inValue.Body.title = title;
            return ((WBAdministrationSoap)(this)).GetWorkflowDefinitionAsync(inValue);
        }
    }
}
