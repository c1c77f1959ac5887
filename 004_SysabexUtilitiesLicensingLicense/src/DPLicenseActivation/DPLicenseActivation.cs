using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;

namespace Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class GetOrders {
        
        private Orders sysabexProductsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public Orders SysabexProducts {
            get {
                return this.sysabexProductsField;
            }
            set {
                this.sysabexProductsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class Orders {
        
        private Order[] orderField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Order", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public Order[] Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class Order {
        
        private string pIDField;
        
        private uint noOfLicencesField;
        
        private bool isTestOrderField;
        
        private uint termOfLicenceField;
        
        private int tsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string PID {
            get {
                return this.pIDField;
            }
            set {
                this.pIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public uint NoOfLicences {
            get {
                return this.noOfLicencesField;
            }
            set {
                this.noOfLicencesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public bool IsTestOrder {
            get {
                return this.isTestOrderField;
            }
            set {
                this.isTestOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public uint TermOfLicence {
            get {
                return this.termOfLicenceField;
            }
            set {
                this.termOfLicenceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public int ts {
            get {
                return this.tsField;
            }
            set {
                this.tsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class Register {
        
        private string pIDField;
        
        private string pNField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string PID {
            get {
                return this.pIDField;
            }
            set {
                this.pIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string PN {
            get {
                return this.pNField;
            }
            set {
                this.pNField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class Update {
        
        private string lRField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string LR {
            get {
                return this.lRField;
            }
            set {
                this.lRField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sysabex.com/licensewebservice/", ConfigurationName="DPLicenseActivation.DPLicenseActivationSoap")]
    public interface DPLicenseActivationSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/licensewebservice/GetOrders", ReplyAction="*")]
        GetOrdersResponse GetOrders(GetOrdersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/licensewebservice/Register", ReplyAction="*")]
        RegisterResponse Register(RegisterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://sysabex.com/licensewebservice/Update", ReplyAction="*")]
        UpdateResponse Update(UpdateRequest request);
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrders", WrapperNamespace="http://sysabex.com/licensewebservice/", IsWrapped=true)]
    public partial class GetOrdersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrders GetOrders;
        
        public GetOrdersRequest() {
        }
        
        public GetOrdersRequest(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.GetOrders GetOrders) {
            this.GetOrders = GetOrders;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class GetOrdersResponse {
        
        private string getOrdersResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string GetOrdersResult {
            get {
                return this.getOrdersResultField;
            }
            set {
                this.getOrdersResultField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(WrapperName="Register", WrapperNamespace="http://sysabex.com/licensewebservice/", IsWrapped=true)]
    public partial class RegisterRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.Register Register;
        
        public RegisterRequest()
        {
        }
        
        public RegisterRequest(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.Register Register)
        {
            this.Register = Register;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class RegisterResponse
    {
        
        private string registerResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string RegisterResult {
            get {
                return this.registerResultField;
            }
            set {
                this.registerResultField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.ServiceModel.MessageContractAttribute(WrapperName="Update", WrapperNamespace="http://sysabex.com/licensewebservice/", IsWrapped=true)]
    public partial class UpdateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://sysabex.com/licensewebservice/", Order=0)]
        public Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.Update Update;
        
        public UpdateRequest() {
        }
        
        public UpdateRequest(Sysabex.Utilities.Licensing.LicenseManagement.DPLicenseActivation.Update Update) {
            this.Update = Update;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.648")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://sysabex.com/licensewebservice/")]
    public partial class UpdateResponse {
        
        private string updateResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string UpdateResult {
            get {
                return this.updateResultField;
            }
            set {
                this.updateResultField = value;
            }
        }
    }
}
