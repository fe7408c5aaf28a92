/*
 * Defines the client-side side of the controller service contract of Coolendar2.exe: the data
 * contracts ActivationTarget, SignedInUser and ControllerMetadata, and the IController operations.
 * ControllerClient implements IController by forwarding each call to its WCF channel. Contract
 * names, namespaces and action URIs must equal the service's for messages to be matched and
 * deserialized. The data-contract properties have private setters, so only the serializer fills
 * them. ControllerClient is built from an explicit binding and endpoint address.
 */
namespace Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller {
    /// <summary>
    /// ActivationTarget, as Coolendar2.exe's Weldefen.Coolendar2.DataContracts defines it
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationTarget", Namespace="http://schemas.datacontract.org/2004/07/Weldefen.Coolendar2.DataContracts")]
    public enum ActivationTarget : int {
        
        /// <summary>
        /// EnumMember without a value serializes the member name, so the names, not the numbers,
        /// must match the service's.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Default = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScheduleWindow = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScheduleManagementWindow = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TaskManagementWindow = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalendarManagementWindow = 4,
    }
    
    /// <summary>
    /// Signed-in user, as Coolendar2.exe's Weldefen.Coolendar2.DataContracts defines it
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="SignedInUser", Namespace="http://schemas.datacontract.org/2004/07/Weldefen.Coolendar2.DataContracts")]
    public class SignedInUser {
        
        /// <summary>
        /// Program prints this as the address the user is signed in at.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Uri ServiceUri { get; private set; }
        
        /// <summary>
        /// Program prints this number as the user's key.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Key { get; private set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id { get; private set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; private set; }
    }
    
    /// <summary>
    /// Controller metadata, as Coolendar2.exe's Weldefen.Coolendar2.DataContracts defines it; User is null when nobody is signed in
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ControllerMetadata", Namespace="http://schemas.datacontract.org/2004/07/Weldefen.Coolendar2.DataContracts")]
    public class ControllerMetadata {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SignedInUser User { get; private set; }
    }
}

namespace Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller {
    
    
    /// <summary>
    /// ConfigurationName matters only for endpoints read from configuration. The constructor below
    /// takes the binding and address directly.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://weldefen.com/WCF/Coolendar2Client", ConfigurationName="WcfProxies.Coolendar2Controller.IController")]
    public interface IController {
        
        /// <summary>
        /// The service dispatches on the Action URI, and the reply is matched by ReplyAction. A
        /// mismatch with the service's values leaves the operation uncallable.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/GetMetadata", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/GetMetadataResponse")]
        Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller.ControllerMetadata GetMetadata();
        
        /// <summary>
        /// A separate operation with its own action, not a task wrapper of SignIn. It returns void
        /// but, being request-reply, still waits for a reply message.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignInAsync", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignInAsyncResponse")]
        void SignInAsync(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignIn", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignInResponse")]
        bool SignIn(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignOutAsync", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignOutAsyncResponse")]
        void SignOutAsync(bool noSignInWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignOut", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignOutResponse")]
        bool SignOut(bool noSignInWindow);
        
        /// <summary>
        /// Activation exists only in this void form, so the caller learns no result beyond the call
        /// returning.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/ActivateAsync", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/ActivateAsyncResponse")]
        void ActivateAsync(Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller.ActivationTarget target);
    }
    
    public partial class ControllerClient : System.ServiceModel.ClientBase<Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller.IController>, Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller.IController {
        
        /// <summary>
        /// A ClientBase whose channel has faulted cannot be used again. A fresh client is needed
        /// after a failed call.
        /// </summary>
        public ControllerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Each member forwards to the channel unchanged. CommunicationException and
        /// TimeoutException from the channel reach the caller.
        /// </summary>
        public Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller.ControllerMetadata GetMetadata() {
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
        
        public void ActivateAsync(Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller.ActivationTarget target) {
            base.Channel.ActivateAsync(target);
        }
    }
}
