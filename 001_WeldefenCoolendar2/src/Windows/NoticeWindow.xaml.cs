/*
 * Two window base classes share a helper that keeps each window invisible until its first showing,
 * chooses its initial "more info" style from the view model, and then makes it visible. The notice
 * window shows its notice in a separate web browser overlay window when the content is a URL or
 * HTML, and hides the overlay for text. It follows the current view model's PropertyChanged to
 * keep the overlay's content and size current, moving its subscription whenever DataContext
 * changes.
 */
using Weldefen.Coolendar2.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Weldefen.Coolendar2.Windows {
    /// <summary>
    /// The constructor hands the window to the helper, which needs the window to implement
    /// IMoreInfoableWindow.
    /// </summary>
    public class MoreInfoableResizableSimpleWindow : ResizableSimpleWindow, IMoreInfoableWindow {
        public MoreInfoableResizableSimpleWindow() {
            MoreInfoableWindowHelper.InitializeMoreInfoableWindow( this );
        }

        public Style MoreInfoStyle {
            get { return (Style)GetValue( MoreInfoStyleProperty ); }
            set { SetValue( MoreInfoStyleProperty, value ); }
        }

        /// <summary>
        /// Stays null until the window first becomes visible; the helper treats null as "no style
        /// chosen yet".
        /// </summary>
        public static readonly DependencyProperty MoreInfoStyleProperty = DependencyProperty.Register( "MoreInfoStyle", typeof( Style ), typeof( MoreInfoableResizableSimpleWindow ) );
    }

    public static class MoreInfoableWindowHelper {
        /// <summary>
        /// Throws ArgumentNullException both for a null window and for a window lacking
        /// IMoreInfoableWindow, the latter carrying its message as the parameter name.
        /// </summary>
        public static void InitializeMoreInfoableWindow( Window window ) {
            if( Object.ReferenceEquals( window, null ) )
                throw new ArgumentNullException( "window" );
            if( Object.ReferenceEquals( window as IMoreInfoableWindow, null ) )
                throw new ArgumentNullException( String.Format( "The window '{0}' is not implement the IMoreInfoableWindow interface.", window.GetType( ) ) );

            var moreInfoableWindow = (IMoreInfoableWindow)window;

            // Hidden by opacity so the window is not seen before a style is chosen.
            window.Opacity = 0;
            // The handler stays attached for the window's lifetime but only acts while
            // MoreInfoStyle is still null, so normally only on the first showing.
            window.IsVisibleChanged += ( _, e ) =>
            {
                if( window.IsVisible && Object.ReferenceEquals( moreInfoableWindow.MoreInfoStyle, null ) ) {
                    // Posted at Loaded priority so the choice is made after higher-priority
                    // dispatcher work has run.
                    window.Dispatcher.BeginInvoke( new Action( () =>
                    {
                        var moreInfoableViewModel = window.DataContext as IMoreInfoableViewModel;
                        // No suitable view model, or IsMoreInfoVisible true, selects the
                        // show-first style; false selects the hide-first style. FindResource
                        // throws if the resource key is not found.
                        if( moreInfoableViewModel == null || moreInfoableViewModel.IsMoreInfoVisible == true )
                            moreInfoableWindow.MoreInfoStyle = (Style)window.FindResource( "ShowFirstMoreInfoStyle" );
                        else
                            moreInfoableWindow.MoreInfoStyle = (Style)window.FindResource( "HideFirstMoreInfoStyle" );

                        // Made visible only after a style is set.
                        window.Opacity = 1;
                    } ), DispatcherPriority.Loaded );
                }
            };
        }
    }

    public class MoreInfoableSimpleWindow : SimpleWindow, IMoreInfoableWindow {
        public MoreInfoableSimpleWindow() {
            MoreInfoableWindowHelper.InitializeMoreInfoableWindow( this );
        }

        public Style MoreInfoStyle {
            get { return (Style)GetValue( MoreInfoStyleProperty ); }
            set { SetValue( MoreInfoStyleProperty, value ); }
        }

        public static readonly DependencyProperty MoreInfoStyleProperty = DependencyProperty.Register( "MoreInfoStyle", typeof( Style ), typeof( MoreInfoableSimpleWindow ) );
    }

    /// <summary>
    /// NoticeWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NoticeWindow : VersatileWindow, IAlwaysTopmostWindow {
        public NoticeWindow() {
            InitializeComponent( );
            // The overlay is built around the hyperlinkedText element and lives as long as this
            // window.
            this.webBrowserOverlay = new NoticeWebBrowserOverlayWindow( this.hyperlinkedText );
            
            this.DataContextChanged += NoticeWindow_DataContextChanged;
        }
        NoticeWebBrowserOverlayWindow webBrowserOverlay;

        /// <summary>
        /// Posted at ContextIdle so the browser is changed only after pending layout and input
        /// work. A blank Url or Html content leaves the overlay in its previous state.
        /// </summary>
        void AdjustWebBrowserContent() {
            // The view model is read now, but ContentType and Content are read inside the deferred
            // callback, so they reflect the values at the time it runs.
            var viewModel = this.DataContext as NoticeWindowViewModel;
            if( viewModel == null )
                return;

            this.Dispatcher.BeginInvoke( () =>
            {
                switch( viewModel.ContentType ) {
                    case CoolendarNoticeApi.DataContracts.NoticeContentType.Url:
                        if( String.IsNullOrWhiteSpace( viewModel.Content ) == false ) {
                            // The Uri constructor throws if Content is not an absolute URI, and
                            // that happens inside the dispatcher callback.
                            this.webBrowserOverlay.WebBrowser.Source = new Uri( viewModel.Content );
                            this.webBrowserOverlay.Visibility = Visibility.Visible;
                        }
                        break;
                    case CoolendarNoticeApi.DataContracts.NoticeContentType.Html:
                        if( String.IsNullOrWhiteSpace( viewModel.Content ) == false ) {
                            this.webBrowserOverlay.WebBrowser.NavigateToString( viewModel.Content );
                            this.webBrowserOverlay.Visibility = Visibility.Visible;
                        }
                        break;
                    case CoolendarNoticeApi.DataContracts.NoticeContentType.Text:
                    default:
                        // Text and any other content type clear the browser source and hide the
                        // overlay.
                        this.webBrowserOverlay.WebBrowser.Source = null;
                        this.webBrowserOverlay.Visibility = Visibility.Hidden;
                        break;
                }
            }, DispatcherPriority.ContextIdle );
        }

        void AdjustWebBrowserSize( ) {
            var viewModel = this.DataContext as NoticeWindowViewModel;
            if( viewModel == null )
                return;
            // Copied as given, with no clamping or minimum size.
            this.webBrowserOverlay.Width = viewModel.PreferredWidth;
            this.webBrowserOverlay.Height = viewModel.PreferredHeight;
        }

        /// <summary>
        /// Moving the subscription means only the current view model drives the overlay; both
        /// adjustments then run at once for the new view model, or return early when it is null.
        /// </summary>
        void NoticeWindow_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e ) {
            var oldViewModel = e.OldValue as NoticeWindowViewModel;
            if( oldViewModel != null )
                oldViewModel.PropertyChanged -= this.NoticeWindowViewModel_PropertyChanged;

            var newViewModel = e.NewValue as NoticeWindowViewModel;
            if( newViewModel != null )
                newViewModel.PropertyChanged += this.NoticeWindowViewModel_PropertyChanged;

            AdjustWebBrowserContent( );
            AdjustWebBrowserSize( );
        }

        void NoticeWindowViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
            // Only these four property names matter; every other change is ignored.
            switch( e.PropertyName ) {
                case "ContentType":
                case "Content":
                    AdjustWebBrowserContent( );
                    break;
                case "PreferredWidth":
                case "PreferredHeight":
                    AdjustWebBrowserSize( );
                    break;
            }
        }
    }
}
