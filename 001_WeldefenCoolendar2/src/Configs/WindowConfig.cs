namespace Weldefen.Coolendar2
{
    /// <summary>
    /// Window settings applied to every new window.
    /// </summary>
    public class WindowConfig : Config
    {
        public WindowConfig()
        {
        }

        public WindowConfig(WindowConfig other)
        {
            this.Topmost = other.Topmost;
        }

        /// <summary>
        /// Whether new windows (other than the always-topmost ones) stay above other programs.
        /// </summary>
        public bool Topmost { get; set; }

        protected override string FileName
        {
            get { return "WindowConfig.xml"; }
        }

        public static WindowConfig Load()
        {
            return Load<WindowConfig>("WindowConfig.xml");
        }
    }
}
