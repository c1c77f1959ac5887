namespace Sysabex.Packaging.ExtensibilityProviders.CSOM.WBAdministration {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateListWorkflowRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateListWorkflow", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateListWorkflowRequestBody Body;
        
        public CreateListWorkflowRequest() {
        }
        
        public CreateListWorkflowRequest(CreateListWorkflowRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateListWorkflowRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string workflowName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string description;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string list;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public System.Guid solutionId;
        
        public CreateListWorkflowRequestBody() {
        }
        
        public CreateListWorkflowRequestBody(string workflowName, string description, string list, System.Guid solutionId) {
            this.workflowName = workflowName;
            this.description = description;
            this.list = list;
            this.solutionId = solutionId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateListWorkflowResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateListWorkflowResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateListWorkflowResponseBody Body;
        
        public CreateListWorkflowResponse() {
        }
        
        public CreateListWorkflowResponse(CreateListWorkflowResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateListWorkflowResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateListWorkflowResult;
        
        public CreateListWorkflowResponseBody() {
        }
        
        public CreateListWorkflowResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateListWorkflowResult) {
            this.CreateListWorkflowResult = CreateListWorkflowResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateSiteWorkflowRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateSiteWorkflow", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateSiteWorkflowRequestBody Body;
        
        public CreateSiteWorkflowRequest() {
        }
        
        public CreateSiteWorkflowRequest(CreateSiteWorkflowRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateSiteWorkflowRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string workflowName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string description;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.Guid solutionId;
        
        public CreateSiteWorkflowRequestBody() {
        }
        
        public CreateSiteWorkflowRequestBody(string workflowName, string description, System.Guid solutionId) {
            this.workflowName = workflowName;
            this.description = description;
            this.solutionId = solutionId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateSiteWorkflowResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateSiteWorkflowResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateSiteWorkflowResponseBody Body;
        
        public CreateSiteWorkflowResponse() {
        }
        
        public CreateSiteWorkflowResponse(CreateSiteWorkflowResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateSiteWorkflowResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateSiteWorkflowResult;
        
        public CreateSiteWorkflowResponseBody() {
        }
        
        public CreateSiteWorkflowResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateSiteWorkflowResult) {
            this.CreateSiteWorkflowResult = CreateSiteWorkflowResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateReusableWorkflowRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateReusableWorkflow", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateReusableWorkflowRequestBody Body;
        
        public CreateReusableWorkflowRequest() {
        }
        
        public CreateReusableWorkflowRequest(CreateReusableWorkflowRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateReusableWorkflowRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string workflowName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string description;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string contentTypeId;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public System.Guid solutionId;
        
        public CreateReusableWorkflowRequestBody() {
        }
        
        public CreateReusableWorkflowRequestBody(string workflowName, string description, string contentTypeId, System.Guid solutionId) {
            this.workflowName = workflowName;
            this.description = description;
            this.contentTypeId = contentTypeId;
            this.solutionId = solutionId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateReusableWorkflowResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateReusableWorkflowResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateReusableWorkflowResponseBody Body;
        
        public CreateReusableWorkflowResponse() {
        }
        
        public CreateReusableWorkflowResponse(CreateReusableWorkflowResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateReusableWorkflowResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateReusableWorkflowResult;
        
        public CreateReusableWorkflowResponseBody() {
        }
        
        public CreateReusableWorkflowResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateReusableWorkflowResult) {
            this.CreateReusableWorkflowResult = CreateReusableWorkflowResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateGlobalReusableWorkflowRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateGlobalReusableWorkflow", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateGlobalReusableWorkflowRequestBody Body;
        
        public CreateGlobalReusableWorkflowRequest() {
        }
        
        public CreateGlobalReusableWorkflowRequest(CreateGlobalReusableWorkflowRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateGlobalReusableWorkflowRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string workflowName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string description;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string contentTypeId;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public System.Guid solutionId;
        
        public CreateGlobalReusableWorkflowRequestBody() {
        }
        
        public CreateGlobalReusableWorkflowRequestBody(string workflowName, string description, string contentTypeId, System.Guid solutionId) {
            this.workflowName = workflowName;
            this.description = description;
            this.contentTypeId = contentTypeId;
            this.solutionId = solutionId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CreateGlobalReusableWorkflowResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CreateGlobalReusableWorkflowResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public CreateGlobalReusableWorkflowResponseBody Body;
        
        public CreateGlobalReusableWorkflowResponse() {
        }
        
        public CreateGlobalReusableWorkflowResponse(CreateGlobalReusableWorkflowResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class CreateGlobalReusableWorkflowResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateGlobalReusableWorkflowResult;
        
        public CreateGlobalReusableWorkflowResponseBody() {
        }
        
        public CreateGlobalReusableWorkflowResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo CreateGlobalReusableWorkflowResult) {
            this.CreateGlobalReusableWorkflowResult = CreateGlobalReusableWorkflowResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class MatchXamlRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="MatchXaml", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public MatchXamlRequestBody Body;
        
        public MatchXamlRequest() {
        }
        
        public MatchXamlRequest(MatchXamlRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class MatchXamlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string workflowName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string xaml;
        
        public MatchXamlRequestBody() {
        }
        
        public MatchXamlRequestBody(string workflowName, string xaml) {
            this.workflowName = workflowName;
            this.xaml = xaml;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class MatchXamlResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="MatchXamlResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public MatchXamlResponseBody Body;
        
        public MatchXamlResponse() {
        }
        
        public MatchXamlResponse(MatchXamlResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class MatchXamlResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo MatchXamlResult;
        
        public MatchXamlResponseBody() {
        }
        
        public MatchXamlResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo MatchXamlResult) {
            this.MatchXamlResult = MatchXamlResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class DeployWorkflowRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DeployWorkflow", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public DeployWorkflowRequestBody Body;
        
        public DeployWorkflowRequest() {
        }
        
        public DeployWorkflowRequest(DeployWorkflowRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class DeployWorkflowRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string workflowName;
        
        public DeployWorkflowRequestBody() {
        }
        
        public DeployWorkflowRequestBody(string workflowName) {
            this.workflowName = workflowName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class DeployWorkflowResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DeployWorkflowResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public DeployWorkflowResponseBody Body;
        
        public DeployWorkflowResponse() {
        }
        
        public DeployWorkflowResponse(DeployWorkflowResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class DeployWorkflowResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo DeployWorkflowResult;
        
        public DeployWorkflowResponseBody() {
        }
        
        public DeployWorkflowResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo DeployWorkflowResult) {
            this.DeployWorkflowResult = DeployWorkflowResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GenerateSolutionTemplateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GenerateSolutionTemplate", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public GenerateSolutionTemplateRequestBody Body;
        
        public GenerateSolutionTemplateRequest() {
        }
        
        public GenerateSolutionTemplateRequest(GenerateSolutionTemplateRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class GenerateSolutionTemplateRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid solutionId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string solutionTemplateId;
        
        public GenerateSolutionTemplateRequestBody() {
        }
        
        public GenerateSolutionTemplateRequestBody(System.Guid solutionId, string solutionTemplateId) {
            this.solutionId = solutionId;
            this.solutionTemplateId = solutionTemplateId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GenerateSolutionTemplateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GenerateSolutionTemplateResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public GenerateSolutionTemplateResponseBody Body;
        
        public GenerateSolutionTemplateResponse() {
        }
        
        public GenerateSolutionTemplateResponse(GenerateSolutionTemplateResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class GenerateSolutionTemplateResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GenerateSolutionTemplateResult;
        
        public GenerateSolutionTemplateResponseBody() {
        }
        
        public GenerateSolutionTemplateResponseBody(string GenerateSolutionTemplateResult) {
            this.GenerateSolutionTemplateResult = GenerateSolutionTemplateResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class DeploySolutionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DeploySolution", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public DeploySolutionRequestBody Body;
        
        public DeploySolutionRequest() {
        }
        
        public DeploySolutionRequest(DeploySolutionRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class DeploySolutionRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string solutionTemplate;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string solutionName;
        
        public DeploySolutionRequestBody() {
        }
        
        public DeploySolutionRequestBody(string solutionTemplate, string solutionName) {
            this.solutionTemplate = solutionTemplate;
            this.solutionName = solutionName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class DeploySolutionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="DeploySolutionResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public DeploySolutionResponseBody Body;
        
        public DeploySolutionResponse() {
        }
        
        public DeploySolutionResponse(DeploySolutionResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class DeploySolutionResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid DeploySolutionResult;
        
        public DeploySolutionResponseBody() {
        }
        
        public DeploySolutionResponseBody(System.Guid DeploySolutionResult) {
            this.DeploySolutionResult = DeploySolutionResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RemoveSolutionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveSolution", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public RemoveSolutionRequestBody Body;
        
        public RemoveSolutionRequest() {
        }
        
        public RemoveSolutionRequest(RemoveSolutionRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class RemoveSolutionRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid solutionId;
        
        public RemoveSolutionRequestBody() {
        }
        
        public RemoveSolutionRequestBody(System.Guid solutionId) {
            this.solutionId = solutionId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RemoveSolutionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RemoveSolutionResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public RemoveSolutionResponseBody Body;
        
        public RemoveSolutionResponse() {
        }
        
        public RemoveSolutionResponse(RemoveSolutionResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class RemoveSolutionResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo RemoveSolutionResult;
        
        public RemoveSolutionResponseBody() {
        }
        
        public RemoveSolutionResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBResultInfo RemoveSolutionResult) {
            this.RemoveSolutionResult = RemoveSolutionResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetWorkflowsForSolutionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetWorkflowsForSolution", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public GetWorkflowsForSolutionRequestBody Body;
        
        public GetWorkflowsForSolutionRequest() {
        }
        
        public GetWorkflowsForSolutionRequest(GetWorkflowsForSolutionRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class GetWorkflowsForSolutionRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid solutionId;
        
        public GetWorkflowsForSolutionRequestBody() {
        }
        
        public GetWorkflowsForSolutionRequestBody(System.Guid solutionId) {
            this.solutionId = solutionId;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetWorkflowsForSolutionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetWorkflowsForSolutionResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public GetWorkflowsForSolutionResponseBody Body;
        
        public GetWorkflowsForSolutionResponse() {
        }
        
        public GetWorkflowsForSolutionResponse(GetWorkflowsForSolutionResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class GetWorkflowsForSolutionResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBWorkflowDefinitionShortInfoCollection GetWorkflowsForSolutionResult;
        
        public GetWorkflowsForSolutionResponseBody() {
        }
        
        public GetWorkflowsForSolutionResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBWorkflowDefinitionShortInfoCollection GetWorkflowsForSolutionResult) {
            this.GetWorkflowsForSolutionResult = GetWorkflowsForSolutionResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetWorkflowDefinitionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetWorkflowDefinition", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public GetWorkflowDefinitionRequestBody Body;
        
        public GetWorkflowDefinitionRequest() {
        }
        
        public GetWorkflowDefinitionRequest(GetWorkflowDefinitionRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class GetWorkflowDefinitionRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string title;
        
        public GetWorkflowDefinitionRequestBody() {
        }
        
        public GetWorkflowDefinitionRequestBody(string title) {
            this.title = title;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetWorkflowDefinitionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetWorkflowDefinitionResponse", Namespace="http://sysabex.com/wbadministrationinterface/", Order=0)]
        public GetWorkflowDefinitionResponseBody Body;
        
        public GetWorkflowDefinitionResponse() {
        }
        
        public GetWorkflowDefinitionResponse(GetWorkflowDefinitionResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/wbadministrationinterface/")]
    public partial class GetWorkflowDefinitionResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public Sysabex.WorkBox.Utilities.WBInterface.WBWorkflowDefinitionInfo GetWorkflowDefinitionResult;
        
        public GetWorkflowDefinitionResponseBody() {
        }
        
        public GetWorkflowDefinitionResponseBody(Sysabex.WorkBox.Utilities.WBInterface.WBWorkflowDefinitionInfo GetWorkflowDefinitionResult) {
            this.GetWorkflowDefinitionResult = GetWorkflowDefinitionResult;
        }
    }
    
}
