namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Controller {
    /// <summary>
    /// ActivationTarget
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationTarget", Namespace="http://schemas.datacontract.org/2004/07/Weldefen.Coolendar2.DataContracts")]
    public enum ActivationTarget : int {
        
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
}

namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Controller {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://weldefen.com/WCF/Coolendar2Client", ConfigurationName="WcfProxies.Coolendar2Controller.IController")]
    public interface IController {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/GetMetadata", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/GetMetadataResponse")]
        Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.ControllerMetadata GetMetadata();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignInAsync", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignInAsyncResponse")]
        void SignInAsync(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignIn", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignInResponse")]
        bool SignIn(string address, string userId, string password, System.Nullable<bool> isSecure, bool noSessionStartingWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignOutAsync", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignOutAsyncResponse")]
        void SignOutAsync(bool noSignInWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/SignOut", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/SignOutResponse")]
        bool SignOut(bool noSignInWindow);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Client/IController/ActivateAsync", ReplyAction="http://weldefen.com/WCF/Coolendar2Client/IController/ActivateAsyncResponse")]
        void ActivateAsync(Weldefen.Coolendar2.WcfProxies.Coolendar2Controller.ActivationTarget target);
    }
}
