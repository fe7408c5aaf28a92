namespace Weldefen.Coolendar2
{
    /// <summary>
    /// How the program runs; read by App.Main before anything starts.
    /// </summary>
    public class RuntimeConfig : Config
    {
        public RuntimeConfig()
        {
        }

        public RuntimeConfig(RuntimeConfig other)
        {
            this.IsMultiInstanceMode = other.IsMultiInstanceMode;
        }

        /// <summary>
        /// When false (the default) a second start activates the running copy and exits.
        /// </summary>
        public bool IsMultiInstanceMode { get; set; }

        protected override string FileName
        {
            get { return "RuntimeConfig.xml"; }
        }

        public static RuntimeConfig Load()
        {
            return Load<RuntimeConfig>("RuntimeConfig.xml");
        }
    }
}
