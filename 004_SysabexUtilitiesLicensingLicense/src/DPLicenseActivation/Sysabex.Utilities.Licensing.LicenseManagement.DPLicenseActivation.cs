namespace Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetOrdersResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetOrdersResponse", Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersResponseBody Body;
        
        public GetOrdersResponse() {
        }
        
        public GetOrdersResponse(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetOrdersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetOrders", Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersRequestBody Body;
        
        public GetOrdersRequest() {
        }
        
        public GetOrdersRequest(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegisterResponse", Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterResponseBody Body;
        
        public RegisterResponse() {
        }
        
        public RegisterResponse(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Register", Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterRequestBody Body;
        
        public RegisterRequest() {
        }
        
        public RegisterRequest(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UpdateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="UpdateResponse", Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateResponseBody Body;
        
        public UpdateResponse() {
        }
        
        public UpdateResponse(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UpdateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Update", Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateRequestBody Body;
        
        public UpdateRequest() {
        }
        
        public UpdateRequest(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateRequestBody Body) {
            this.Body = Body;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/licensewebservice/")]
    public class GetOrdersResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetOrdersResult;
        
        public GetOrdersResponseBody() {
        }
        
        public GetOrdersResponseBody(string GetOrdersResult) {
            this.GetOrdersResult = GetOrdersResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/licensewebservice/")]
    public class UpdateRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string productName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string productKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int orderId;
        
        public UpdateRequestBody() {
        }
        
        public UpdateRequestBody(string login, string password, string productName, string productKey, int orderId) {
            this.login = login;
            this.password = password;
            this.productName = productName;
            this.productKey = productKey;
            this.orderId = orderId;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/licensewebservice/")]
    public class UpdateResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string UpdateResult;
        
        public UpdateResponseBody() {
        }
        
        public UpdateResponseBody(string UpdateResult) {
            this.UpdateResult = UpdateResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/licensewebservice/")]
    public class GetOrdersRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string productName;
        
        public GetOrdersRequestBody() {
        }
        
        public GetOrdersRequestBody(string login, string password, string productName) {
            this.login = login;
            this.password = password;
            this.productName = productName;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/licensewebservice/")]
    public class RegisterRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string login;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string productName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string productKey;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int orderId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string title;
        
        public RegisterRequestBody() {
        }
        
        public RegisterRequestBody(string login, string password, string productName, string productKey, int orderId, string title) {
            this.login = login;
            this.password = password;
            this.productName = productName;
            this.productKey = productKey;
            this.orderId = orderId;
            this.title = title;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://sysabex.com/licensewebservice/")]
    public class RegisterResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string RegisterResult;
        
        public RegisterResponseBody() {
        }
        
        public RegisterResponseBody(string RegisterResult) {
            this.RegisterResult = RegisterResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class DPLicenseActivationSoapClient : System.ServiceModel.ClientBase<DPLicenseActivationSoap>, DPLicenseActivationSoap {
        
        public DPLicenseActivationSoapClient() {
        }
        
        public DPLicenseActivationSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DPLicenseActivationSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DPLicenseActivationSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DPLicenseActivationSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersResponse Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.DPLicenseActivationSoap.GetOrders(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersRequest request) {
            return base.Channel.GetOrders(request);
        }
        
        public string GetOrders(string login, string password, string productName) {
            Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersRequest inValue = new Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersRequest();
            inValue.Body = new Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersRequestBody();
            inValue.Body.login = login;
            inValue.Body.password = password;
            inValue.Body.productName = productName;
            Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrdersResponse retVal = ((Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.DPLicenseActivationSoap)(this)).GetOrders(inValue);
            return retVal.Body.GetOrdersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterResponse Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.DPLicenseActivationSoap.Register(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterRequest request) {
            return base.Channel.Register(request);
        }
        
        public string Register(string login, string password, string productName, string productKey, int orderId, string title) {
            Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterRequest inValue = new Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterRequest();
            inValue.Body = new Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterRequestBody();
            inValue.Body.login = login;
            inValue.Body.password = password;
            inValue.Body.productName = productName;
            inValue.Body.productKey = productKey;
            inValue.Body.orderId = orderId;
            inValue.Body.title = title;
            Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.RegisterResponse retVal = ((Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.DPLicenseActivationSoap)(this)).Register(inValue);
            return retVal.Body.RegisterResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateResponse Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.DPLicenseActivationSoap.Update(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateRequest request) {
            return base.Channel.Update(request);
        }
        
        public string Update(string login, string password, string productName, string productKey, int orderId) {
            Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateRequest inValue = new Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateRequest();
            inValue.Body = new Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateRequestBody();
            inValue.Body.login = login;
            inValue.Body.password = password;
            inValue.Body.productName = productName;
            inValue.Body.productKey = productKey;
            inValue.Body.orderId = orderId;
            Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.UpdateResponse retVal = ((Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.DPLicenseActivationSoap)(this)).Update(inValue);
            return retVal.Body.UpdateResult;
        }
    }
}
