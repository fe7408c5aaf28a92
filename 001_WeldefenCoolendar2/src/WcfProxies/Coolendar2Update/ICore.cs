namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Update {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://weldefen.com/WCF/Coolendar2Update", ConfigurationName="WcfProxies.Coolendar2Update.ICore", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface ICore {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Update/ICore/GetWinClientInfo", ReplyAction="http://weldefen.com/WCF/Coolendar2Update/ICore/GetWinClientInfoResponse")]
        Weldefen.Coolendar2.WcfProxies.Coolendar2Update.WinClientInfo GetWinClientInfo(string preferredCulture, Weldefen.Coolendar2.WcfProxies.Coolendar2Update.Platform platform);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/Coolendar2Update/ICore/GetWinClientInfo2", ReplyAction="http://weldefen.com/WCF/Coolendar2Update/ICore/GetWinClientInfo2Response")]
        Weldefen.Coolendar2.WcfProxies.Coolendar2Update.WinClientInfo GetWinClientInfo2(string preferredCulture, Weldefen.Coolendar2.WcfProxies.Coolendar2Update.Platform platform, bool isActive);
    }
}
