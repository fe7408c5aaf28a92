namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Log {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CoreClient : System.ServiceModel.ClientBase<Weldefen.Coolendar2.WcfProxies.Coolendar2Log.ICore>, Weldefen.Coolendar2.WcfProxies.Coolendar2Log.ICore {
        
        public CoreClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void AddStartDateTimeLog(string identifier) {
            base.Channel.AddStartDateTimeLog(identifier);
        }
        
        public void AddEndDateTimeLog(string identifier) {
            base.Channel.AddEndDateTimeLog(identifier);
        }
    }
}
