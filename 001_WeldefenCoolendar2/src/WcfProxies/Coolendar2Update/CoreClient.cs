namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Update {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CoreClient : System.ServiceModel.ClientBase<Weldefen.Coolendar2.WcfProxies.Coolendar2Update.ICore>, Weldefen.Coolendar2.WcfProxies.Coolendar2Update.ICore {
        
        public CoreClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Weldefen.Coolendar2.WcfProxies.Coolendar2Update.WinClientInfo GetWinClientInfo(string preferredCulture, Weldefen.Coolendar2.WcfProxies.Coolendar2Update.Platform platform) {
            return base.Channel.GetWinClientInfo(preferredCulture, platform);
        }
        
        public Weldefen.Coolendar2.WcfProxies.Coolendar2Update.WinClientInfo GetWinClientInfo2(string preferredCulture, Weldefen.Coolendar2.WcfProxies.Coolendar2Update.Platform platform, bool isActive) {
            return base.Channel.GetWinClientInfo2(preferredCulture, platform, isActive);
        }
    }
}
