namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// The upload/download queue. Closing only hides it while signed in, so the transfers keep
    /// running; WindowManager closes it for real when the session ends.
    /// </summary>
    public partial class UploadDownloadWindow : VersatileWindow, IStandByWindow
    {
        public UploadDownloadWindow()
        {
            this.InitializeComponent();
        }

        public bool IsSessionRequired
        {
            get { return true; }
        }
    }
}
