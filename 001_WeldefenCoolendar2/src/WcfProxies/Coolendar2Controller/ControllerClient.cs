namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Controller {
    
    
    /// <summary>
    /// The metadata a running Coolendar2.exe returns (WcfServices' DataContracts.ControllerMetadata on the wire).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ControllerMetadata", Namespace="http://schemas.datacontract.org/2004/07/Weldefen.Coolendar2.DataContracts")]
    public partial class ControllerMetadata {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.SignedInUser User { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SignedInUser", Namespace="http://schemas.datacontract.org/2004/07/Weldefen.Coolendar2.DataContracts")]
    public partial class SignedInUser {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Uri ServiceUri { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Key { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ControllerClient : System.ServiceModel.ClientBase<Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.IController>, Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.IController {
        
        public ControllerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.ControllerMetadata GetMetadata() {
            return base.Channel.GetMetadata();
        }
        
        public void SignInAsync(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow) {
            base.Channel.SignInAsync(address, userId, password, isSecure, noSessionStartingWindow);
        }
        
        public bool SignIn(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow) {
            return base.Channel.SignIn(address, userId, password, isSecure, noSessionStartingWindow);
        }
        
        public void SignOutAsync(bool noSignInWindow) {
            base.Channel.SignOutAsync(noSignInWindow);
        }
        
        public bool SignOut(bool noSignInWindow) {
            return base.Channel.SignOut(noSignInWindow);
        }
        
        public void ActivateAsync(Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.ActivationTarget target) {
            base.Channel.ActivateAsync(target);
        }
    }
}
