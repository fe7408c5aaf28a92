namespace Weldefen.Coolendar2.WcfProxies.Coolendar2Update {
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="WinClientInfo", Namespace="http://weldefen.com/WCF/Coolendar2Update")]
    public partial class WinClientInfo {
        
        /// <summary>
        /// Member names and this namespace must match the service's contract. A renamed member is
        /// not read and comes back null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LatestVersion { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DownloadUrl { get; set; }
    }
    
    /// <summary>
    /// Data contract enums travel by member name, so renaming Win32 or Win64 breaks exchange with
    /// the service.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Platform", Namespace="http://weldefen.com/WCF/Coolendar2Update")]
    public enum Platform : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Win32 = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Win64 = 1,
    }
}
