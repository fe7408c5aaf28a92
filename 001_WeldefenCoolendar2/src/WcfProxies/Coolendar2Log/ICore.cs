namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Log {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://weldefen.com/WCF/Coolendar2Log", ConfigurationName="WcfProxies.Coolendar2Log.ICore", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface ICore {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://weldefen.com/WCF/Coolendar2Log/ICore/AddStartDateTimeLog")]
        void AddStartDateTimeLog(string identifier);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://weldefen.com/WCF/Coolendar2Log/ICore/AddEndDateTimeLog")]
        void AddEndDateTimeLog(string identifier);
    }
}
