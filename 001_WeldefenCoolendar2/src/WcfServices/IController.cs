/*
 * WCF service contract to sign in and out, activate a window and read metadata. Its namespace and
 * operation names match the generated proxy's IController, so both must change together.
 */
namespace Weldefen.Coolendar2.WcfServices {
    using Weldefen.Coolendar2.DataContracts;
    using System.ServiceModel;
    using System;
    
    
    /// <summary>
    /// The namespace must equal the proxy's, because WCF builds each action as
    /// namespace/IController/operation.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://weldefen.com/WCF/Coolendar2Client", SessionMode=System.ServiceModel.SessionMode.Allowed)]
    public interface IController {
        
        [System.ServiceModel.OperationContractAttribute]
        Weldefen.Coolendar2.DataContracts.ControllerMetadata GetMetadata();
        
        /// <summary>
        /// SignInAsync returns void over a request-reply call, so callers get no result; SignIn
        /// returns a bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        void SignInAsync(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow);
        
        [System.ServiceModel.OperationContractAttribute]
        bool SignIn(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow);
        
        [System.ServiceModel.OperationContractAttribute]
        void SignOutAsync(bool noSignInWindow);
        
        [System.ServiceModel.OperationContractAttribute]
        bool SignOut(bool noSignInWindow);
        
        [System.ServiceModel.OperationContractAttribute]
        void ActivateAsync(Weldefen.Coolendar2.DataContracts.ActivationTarget target);
    }
}
