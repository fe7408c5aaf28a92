namespace Weldefen.Coolendar2.WcfProxies.CoolendarNotice {
    
    
    /// <summary>
    /// The notice service that NoticeManager asks (004's contracts).
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://weldefen.com/WCF/CoolendarNotice", ConfigurationName="WcfProxies.CoolendarNotice.ICore", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface ICore {
        
        /// <summary>
        /// Keys of the notices in use on the filter's date for its target, version and culture.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/CoolendarNotice/ICore/GetThenNoticeKey", ReplyAction="http://weldefen.com/WCF/CoolendarNotice/ICore/GetThenNoticeKeyResponse")]
        System.Collections.Generic.IList<Weldefen.CoolendarNoticeApi.DataContracts.ThenNoticeKey> GetThenNoticeKey(Weldefen.CoolendarNoticeApi.DataContracts.ThenNoticeFilter filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/CoolendarNotice/ICore/GetNoticeByKey", ReplyAction="http://weldefen.com/WCF/CoolendarNotice/ICore/GetNoticeByKeyResponse")]
        System.Collections.Generic.IList<Weldefen.CoolendarNoticeApi.DataContracts.Notice> GetNoticeByKey(System.Collections.Generic.IList<int> keys);
        
        /// <summary>
        /// The notices in use that match the filter (any date unless it gives a period).
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://weldefen.com/WCF/CoolendarNotice/ICore/GetNotice", ReplyAction="http://weldefen.com/WCF/CoolendarNotice/ICore/GetNoticeResponse")]
        System.Collections.Generic.IList<Weldefen.CoolendarNoticeApi.DataContracts.Notice> GetNotice(Weldefen.CoolendarNoticeApi.DataContracts.NoticeFilter filter, Weldefen.CoolendarCommonApi.DataContracts.Range range, Weldefen.CoolendarCommonApi.DataContracts.Sort<Weldefen.CoolendarNoticeApi.DataContracts.NoticeSortTarget> sort);
    }
}
