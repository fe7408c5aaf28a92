namespace Weldefen.Coolendar2.WcfProxies.CoolendarNotice {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CoreClient : System.ServiceModel.ClientBase<Weldefen.Coolendar2.WcfProxies.CoolendarNotice.ICore>, Weldefen.Coolendar2.WcfProxies.CoolendarNotice.ICore {
        
        public CoreClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Collections.Generic.IList<Weldefen.CoolendarNoticeApi.DataContracts.ThenNoticeKey> GetThenNoticeKey(Weldefen.CoolendarNoticeApi.DataContracts.ThenNoticeFilter filter) {
            return base.Channel.GetThenNoticeKey(filter);
        }
        
        public System.Collections.Generic.IList<Weldefen.CoolendarNoticeApi.DataContracts.Notice> GetNoticeByKey(System.Collections.Generic.IList<int> keys) {
            return base.Channel.GetNoticeByKey(keys);
        }
        
        public System.Collections.Generic.IList<Weldefen.CoolendarNoticeApi.DataContracts.Notice> GetNotice(Weldefen.CoolendarNoticeApi.DataContracts.NoticeFilter filter, Weldefen.CoolendarCommonApi.DataContracts.Range range, Weldefen.CoolendarCommonApi.DataContracts.Sort<Weldefen.CoolendarNoticeApi.DataContracts.NoticeSortTarget> sort) {
            return base.Channel.GetNotice(filter, range, sort);
        }
    }
}
