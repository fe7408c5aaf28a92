using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Weldefen.Coolendar2.Controls;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// A borderless window holding the web browser of a URL or HTML notice, kept over the notice
    /// window's text (a WebBrowser cannot be layered inside a WPF window's own content). It is
    /// owned by the notice window, so it moves, minimizes and closes with it.
    /// </summary>
    public class NoticeWebBrowserOverlayWindow : Window
    {
        private readonly FrameworkElement target;
        private Window ownerWindow;

        public NoticeWebBrowserOverlayWindow(HyperlinkedText target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            this.target = target;
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.WebBrowser = new WebBrowser();
            this.Content = this.WebBrowser;

            this.target.Loaded += (_, e) => this.AttachOwner();
            this.target.SizeChanged += (_, e) => this.AdjustPosition();
            this.IsVisibleChanged += (_, e) => this.AdjustPosition();
        }

        public WebBrowser WebBrowser { get; private set; }

        private void AttachOwner()
        {
            var window = Window.GetWindow(this.target);
            if (window == null || window == this.ownerWindow)
                return;

            this.ownerWindow = window;
            this.Owner = window;
            window.LocationChanged += (_, e) => this.AdjustPosition();
            window.SizeChanged += (_, e) => this.AdjustPosition();
            this.AdjustPosition();
        }

        /// <summary>
        /// Puts the window's top-left corner on the target's, in device-independent units.
        /// </summary>
        private void AdjustPosition()
        {
            var source = PresentationSource.FromVisual(this.target);
            if (source == null || source.CompositionTarget == null)
                return;

            var topLeft = source.CompositionTarget.TransformFromDevice.Transform(this.target.PointToScreen(new Point(0, 0)));
            this.Left = topLeft.X;
            this.Top = topLeft.Y;
        }
    }
}
