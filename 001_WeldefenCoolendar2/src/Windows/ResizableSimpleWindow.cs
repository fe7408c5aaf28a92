/*
 * Provides template-driven window chrome: OnApplyTemplate finds optional title-bar buttons and
 * edge and corner thumbs by part name, wires the buttons to change WindowState and the thumbs to
 * WindowBase.ResizeWindow with matching sides, hooks WM_GETMINMAXINFO and binds Escape to restore.
 * UpdateState derives read-only state and capability flags such as IsNormal, IsResizable and
 * IsMaximizable from WindowState plus AllowResize and AllowMinimize. It reruns on every state
 * change and on either setting's change, so templates can bind to current values. Thumb resizing
 * is gated by IsResizable, so it only works while Normal. PersistableResizableSimpleWindow exposes
 * opacity, restore bounds and an extended window state through IPersistableWindow.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// Part 기반 리사이징 가능한 SimpleWindow
    /// </summary>
    [TemplatePart(Name = "PART_LeftResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_BottomResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_LeftTopResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_BottomLeftResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_MinimizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MaximizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NormalMaximizeButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BottomRightResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_LeftBottomResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TopLeftResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TopResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_TopRightResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_RightTopResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_RightResizeThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_RightBottomResizeThumb", Type = typeof(Thumb))]
    public class ResizableSimpleWindow : SimpleWindow
    {
        /// <summary>
        /// Template parts captured in OnApplyTemplate; any of them is null when the template lacks
        /// that part, so each is null-checked before its handler is attached.
        /// </summary>
        Button minimizeButton;
        Button maximizeButton;
        Button normalMaximizeButton;
        Thumb leftTopResizeThumb;
        Thumb leftResizeThumb;
        Thumb leftBottomResizeThumb;
        Thumb topLeftResizeThumb;
        Thumb topResizeThumb;
        Thumb topRightResizeThumb;
        Thumb rightTopResizeThumb;
        Thumb rightResizeThumb;
        Thumb rightBottomResizeThumb;
        Thumb bottomLeftResizeThumb;
        Thumb bottomResizeThumb;
        Thumb bottomRightResizeThumb;

        /// <summary>
        /// Both settings default to true, and a change to either reruns UpdateState so the derived
        /// flags and ResizeMode follow at once.
        /// </summary>
        public static readonly DependencyProperty AllowResizeProperty = DependencyProperty.Register("AllowResize", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(AllowResizeChanged)));
        public static readonly DependencyProperty AllowMinimizeProperty = DependencyProperty.Register("AllowMinimize", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(AllowMinimizeChanged)));
        /// <summary>
        /// Read-only keys: outside code can read and bind these, but only this class can set them,
        /// through the private setters used by UpdateState.
        /// </summary>
        private static readonly DependencyPropertyKey IsMinimizedPropertyKey = DependencyProperty.RegisterReadOnly("IsMinimized", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsMinimizedProperty = IsMinimizedPropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey IsNormalPropertyKey = DependencyProperty.RegisterReadOnly("IsNormal", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsNormalProperty = IsNormalPropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey IsMaximizedPropertyKey = DependencyProperty.RegisterReadOnly("IsMaximized", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsMaximizedProperty = IsMaximizedPropertyKey.DependencyProperty;

        /// <summary>
        /// Capability flags default to true and state flags to false until UpdateState first runs
        /// at the end of OnApplyTemplate.
        /// </summary>
        private static readonly DependencyPropertyKey IsResizableKeyProperty = DependencyProperty.RegisterReadOnly("IsResizable", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsResizableProperty = IsResizableKeyProperty.DependencyProperty;
        private static readonly DependencyPropertyKey IsMinimizablePropertyKey = DependencyProperty.RegisterReadOnly("IsMinimizable", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsMinimizableProperty = IsMinimizablePropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey IsNormalablePropertyKey = DependencyProperty.RegisterReadOnly("IsNormalable", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsNormalableProperty = IsNormalablePropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey IsMaximizablePropertyKey = DependencyProperty.RegisterReadOnly("IsMaximizable", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsMaximizableProperty = IsMaximizablePropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey IsChromeBorderRoundedPropertyKey = DependencyProperty.RegisterReadOnly("IsChromeBorderRounded", typeof(bool), typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsChromeBorderRoundedProperty = IsChromeBorderRoundedPropertyKey.DependencyProperty;

        static ResizableSimpleWindow()
        {
            // Makes WPF look up the default style keyed on this type, which supplies the template
            // carrying the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizableSimpleWindow), new FrameworkPropertyMetadata(typeof(ResizableSimpleWindow)));
        }

        // 리사이징 window함수
        void ResizeWindow(System.Windows.Controls.Primitives.DragDeltaEventArgs e, WindowBase.Sides sides)
        {
            // Drag deltas are dropped while IsResizable is false, which UpdateState sets when the
            // window is not Normal or AllowResize is off, so a maximized window cannot be dragged
            // larger by its thumbs.
            if (!this.IsResizable) return;
            WindowBase.ResizeWindow(this, e, sides);
        }

        // 세 프로퍼티의 값에 따라 각각의 프로퍼티를 다시 설정해준다.
        void UpdateState()
        {
            // WindowState has three values, so exactly one of these three flags is true after each
            // run.
            IsMinimized = WindowState == WindowState.Minimized;
            IsNormal = WindowState == WindowState.Normal;
            IsMaximized = WindowState == WindowState.Maximized;

            // Example: AllowResize true while Maximized gives IsResizable false, IsMinimizable
            // true, IsNormalable true, IsMaximizable false; AllowResize false while Normal gives
            // IsResizable, IsNormalable and IsMaximizable false, and IsMinimizable follows
            // AllowMinimize.
            IsResizable = AllowResize && WindowState == WindowState.Normal;
            // Either setting permits minimizing, so AllowResize alone also enables it even when
            // AllowMinimize is false.
            IsMinimizable = (AllowMinimize || AllowResize) && !(WindowState == WindowState.Minimized);
            IsNormalable = !(WindowState == WindowState.Normal);
            IsMaximizable = AllowResize && !(WindowState == WindowState.Maximized);
            IsChromeBorderRounded = IsNormal;

            // Queued at Loaded priority instead of applied immediately; the lambda reads
            // IsResizable and the settings when it runs, so the ResizeMode it applies matches
            // their values at that point.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var resizeMode = System.Windows.ResizeMode.CanResize;
                // Example: Normal with AllowResize true keeps CanResize; Maximized with
                // AllowResize true gives CanMinimize; AllowResize and AllowMinimize both false
                // gives NoResize.
                if (!this.IsResizable) resizeMode = (AllowMinimize || AllowResize) ? System.Windows.ResizeMode.CanMinimize : ResizeMode.NoResize;
                this.ResizeMode = resizeMode;
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // WindowProc
        IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only this one message is handled; all others leave handled false, so WPF and the
            // default window procedure still process them.
            switch (msg)
            {
                case 0x0024: // WM_GETMINMAXINFO
                    // The MINMAXINFO structure arrives through lParam and is filled by WindowBase;
                    // handled is set so default processing does not overwrite it, and zero is the
                    // result Win32 expects when the message is processed.
                    WindowBase.WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        // OnApplyTemplate()
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            minimizeButton = GetTemplateChild("PART_MinimizeButton") as Button;
            maximizeButton = GetTemplateChild("PART_MaximizeButton") as Button;
            normalMaximizeButton = GetTemplateChild("PART_NormalMaximizeButton") as Button;

            leftTopResizeThumb = GetTemplateChild("PART_LeftTopResizeThumb") as Thumb;
            leftResizeThumb = GetTemplateChild("PART_LeftResizeThumb") as Thumb;
            leftBottomResizeThumb = GetTemplateChild("PART_LeftBottomResizeThumb") as Thumb;

            topLeftResizeThumb = GetTemplateChild("PART_TopLeftResizeThumb") as Thumb;
            topResizeThumb = GetTemplateChild("PART_TopResizeThumb") as Thumb;
            topRightResizeThumb = GetTemplateChild("PART_TopRightResizeThumb") as Thumb;

            rightTopResizeThumb = GetTemplateChild("PART_RightTopResizeThumb") as Thumb;
            rightResizeThumb = GetTemplateChild("PART_RightResizeThumb") as Thumb;
            rightBottomResizeThumb = GetTemplateChild("PART_RightBottomResizeThumb") as Thumb;

            bottomLeftResizeThumb = GetTemplateChild("PART_BottomLeftResizeThumb") as Thumb;
            bottomResizeThumb = GetTemplateChild("PART_BottomResizeThumb") as Thumb;
            bottomRightResizeThumb = GetTemplateChild("PART_BottomRightResizeThumb") as Thumb;

            // Hooks this window's Win32 message stream so WindowProc sees every message; this
            // needs the window handle to exist when the template is applied.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(WindowProc));
            // Escape restores the window to Normal, and IsNormalable is passed as the command's
            // can-execute check, so the key has no effect while the window is already Normal.
            var keyBinding = new KeyBinding(new DelegateCommand(() => this.WindowState = WindowState.Normal, () => IsNormalable), Key.Escape, ModifierKeys.None);
            // Targets the window itself so the command is routed here regardless of which child
            // has focus.
            keyBinding.CommandTarget = this;
            this.InputBindings.Add(keyBinding);

            // OnApplyTemplate() - minimizeButton click event
            if (minimizeButton != null) minimizeButton.Click += (_, e) => WindowState = WindowState.Minimized;
            // OnApplyTemplate() - maximizeButton click event
            if (maximizeButton != null) maximizeButton.Click += (_, e) => WindowState = WindowState.Maximized;
            // OnApplyTemplate() - normalMaximizeButton click event
            if (normalMaximizeButton != null) normalMaximizeButton.Click += (_, e) => WindowState = WindowState.Normal;
        
            // OnApplyTemplate() - leftTopResizeThumb dragDelta event
            if (leftTopResizeThumb != null) leftTopResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Left | WindowBase.Sides.Top);
            // Each thumb passes the sides it moves; paired part names such as LeftTop and TopLeft
            // map to the same Left and Top sides, so either may appear in a template.
            if (leftResizeThumb != null) leftResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Left);
            if (leftBottomResizeThumb != null) leftBottomResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Left | WindowBase.Sides.Bottom);

            if (topLeftResizeThumb != null) topLeftResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Left | WindowBase.Sides.Top);
            if (topResizeThumb != null) topResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Top);
            if (topRightResizeThumb != null) topRightResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Top | WindowBase.Sides.Right);

            if (rightTopResizeThumb != null) rightTopResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Top | WindowBase.Sides.Right);
            if (rightResizeThumb != null) rightResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Right);
            if (rightBottomResizeThumb != null) rightBottomResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Right | WindowBase.Sides.Bottom);

            if (bottomLeftResizeThumb != null) bottomLeftResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Left | WindowBase.Sides.Bottom);
            if (bottomResizeThumb != null) bottomResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Bottom);
            if (bottomRightResizeThumb != null) bottomRightResizeThumb.DragDelta += (_, e) => ResizeWindow(e, WindowBase.Sides.Right | WindowBase.Sides.Bottom);

            // Runs once on every later state change and once now, so the flags and ResizeMode
            // match the initial state before any change happens.
            StateChanged += (_, e) => UpdateState();
            UpdateState();
        }

        // OnTitleBarMouseLeftButtonDown()
        protected override void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the press is not processed further by other handlers.
            e.Handled = true;
            // Any click after the first no longer starts a drag; only a double click toggles
            // state, so a triple click does nothing.
            if (e.ClickCount > 1)
            {
                if (e.ClickCount == 2)
                {
                    // Example: Maximized restores to Normal; Normal with AllowResize true
                    // maximizes; Normal with AllowResize false has IsMaximizable false and does
                    // nothing, and a minimized window matches neither branch.
                    if (IsMaximized && IsNormalable)
                        WindowState = WindowState.Normal;
                    else if (IsNormal && IsMaximizable)
                        WindowState = WindowState.Maximized;
                }
            }
            else
                DragMove();
        }

        //-----------------------------
        // Declare Properties
        //-----------------------------
        public bool AllowResize
        {
            // Turning this off disables thumb resizing and maximizing, but it leaves restoring
            // from another state available.
            get { return (bool)GetValue(AllowResizeProperty); }
            set { SetValue(AllowResizeProperty, value); }
        }

        public bool AllowMinimize
        {
            get { return (bool)GetValue(AllowMinimizeProperty); }
            set { SetValue(AllowMinimizeProperty, value); }
        }

        /// <summary>
        /// Set only by UpdateState, so it reflects WindowState as of the last StateChanged or
        /// setting change.
        /// </summary>
        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            private set { SetValue(IsMinimizedPropertyKey, value); }
        }

        public bool IsNormal
        {
            get { return (bool)GetValue(IsNormalProperty); }
            private set { SetValue(IsNormalPropertyKey, value); }
        }

        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            private set { SetValue(IsMaximizedPropertyKey, value); }
        }

        /// <summary>
        /// Read by ResizeWindow and by the deferred ResizeMode update, so it controls both thumb
        /// resizing and the system resize mode.
        /// </summary>
        public bool IsResizable
        {
            get { return (bool)GetValue(IsResizableProperty); }
            private set { SetValue(IsResizableKeyProperty, value); }
        }

        public bool IsMinimizable
        {
            get { return (bool)GetValue(IsMinimizableProperty); }
            private set { SetValue(IsMinimizablePropertyKey, value); }
        }

        /// <summary>
        /// Also serves as the can-execute check for the Escape key binding added in
        /// OnApplyTemplate.
        /// </summary>
        public bool IsNormalable
        {
            get { return (bool)GetValue(IsNormalableProperty); }
            private set { SetValue(IsNormalablePropertyKey, value); }
        }

        public bool IsMaximizable
        {
            get { return (bool)GetValue(IsMaximizableProperty); }
            private set { SetValue(IsMaximizablePropertyKey, value); }
        }

        public bool IsChromeBorderRounded
        {
            get { return (bool)GetValue(IsChromeBorderRoundedProperty); }
            private set { SetValue(IsChromeBorderRoundedPropertyKey, value); }
        }

        /// <summary>
        /// The property is registered on this type, so d is always a ResizableSimpleWindow or a
        /// subclass and the cast holds.
        /// </summary>
        static void AllowResizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (ResizableSimpleWindow)d;
            window.UpdateState();
        }

        /// <summary>
        /// Same path as AllowResizeChanged, since both settings feed the IsMinimizable rule and the
        /// ResizeMode choice.
        /// </summary>
        static void AllowMinimizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (ResizableSimpleWindow)d;
            window.UpdateState();
        }
    }

    //-----------------------------
    // PersistableResizableSimpleWindow
    //-----------------------------
    public class PersistableResizableSimpleWindow : ResizableSimpleWindow, IPersistableWindow
    {
        //-----------------------------
        // Window.Opacity
        //-----------------------------
        double IPersistableWindow.Opacity
        {
            // Explicit interface implementation that forwards straight to Window.Opacity, so
            // persisting and restoring opacity acts on the real window.
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        //-----------------------------
        // Window.WindowStateEx (additional WindowState)
        //-----------------------------
        public Weldefen.Coolendar2Api.DataContracts.WindowStateEx WindowStateEx
        {
            // Converts between WindowState and the API's WindowStateEx; assigning it sets
            // WindowState, which raises StateChanged when the value changes and so reruns
            // UpdateState.
            get { return WindowState.ToWindowStateEx(); }
            set { WindowState = value.ToWindowState(); }
        }

        //-----------------------------
        // Window.RestoreBounds
        //-----------------------------
        Rect IPersistableWindow.RestoreBounds
        {
            // Read-only pass-through of Window.RestoreBounds, the size and position the window
            // returns to when leaving minimized or maximized state.
            get { return base.RestoreBounds; }
        }
    }
}
