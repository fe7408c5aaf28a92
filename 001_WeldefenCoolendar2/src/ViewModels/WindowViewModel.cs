using Weldefen.Coolendar2;
using Weldefen.Coolendar2.Windows;
using Weldefen.Coolendar2Api.Client.Tags;
using System;
using System.Windows.Input;
using System.Windows.Threading;
namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 창 뷰모델을 나타냅니다.
    /// </summary>
    public abstract class WindowViewModel : UpdatableViewModel
    {
        SecurityMode? securityMode = null;
        bool isAdmin = false;
        string connectionRecoveryInfo = null;
        string windowTitle = null;
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="dispatcher">Dispatcher 객체.</param>
        protected WindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
        /// <summary>
        /// 보안 모드.
        /// </summary>
        public SecurityMode? SecurityMode
        {
            get { return this.securityMode; }
            // Also raises change notifications for the three Is*SecurityMode flags, which derive
            // from this field; without listing them, bindings to those flags would not refresh.
            private set { this.SetProperty(ref this.securityMode, value, "SecurityMode", "IsNoSecurityMode", "IsNormalSecurityMode", "IsHighSecurityMode"); }
        }
        /// <summary>
        /// 보안 없음 모드 여부.
        /// </summary>
        public bool IsNoSecurityMode
        {
            get { return this.securityMode == ViewModels.SecurityMode.No; }
            // Setting false leaves the mode unchanged; only true switches it. The same holds for
            // the other two flags.
            private set { this.SecurityMode = (value ? ViewModels.SecurityMode.No : this.SecurityMode); }
        }
        /// <summary>
        /// 일반 보안 모드 여부.
        /// </summary>
        public bool IsNormalSecurityMode
        {
            get { return this.securityMode == ViewModels.SecurityMode.Normal; }
            private set { this.SecurityMode = (value ? ViewModels.SecurityMode.Normal : this.SecurityMode); }
        }
        /// <summary>
        /// 강도 높은 보안 모드 여부.
        /// </summary>
        public bool IsHighSecurityMode
        {
            get { return this.securityMode == ViewModels.SecurityMode.High; }
            private set { this.SecurityMode = (value ? ViewModels.SecurityMode.High : this.SecurityMode); }
        }
        /// <summary>
        /// 관리자 여부.
        /// </summary>
        public bool IsAdmin
        {
            get { return this.isAdmin; }
            private set { this.SetProperty(ref this.isAdmin, value, "IsAdmin"); }
        }
        /// <summary>
        /// 연결 복구 정보.
        /// </summary>
        public string ConnectionRecoveryInfo
        {
            get { return this.connectionRecoveryInfo; }
            private set { this.SetProperty(ref this.connectionRecoveryInfo, value, "ConnectionRecoveryInfo"); }
        }
        /// <summary>
        /// 창 제목.
        /// </summary>
        public virtual string WindowTitle
        {
            get { return this.windowTitle; }
            protected set { this.SetProperty(ref this.windowTitle, value, "WindowTitle"); }
        }
        /// <summary>
        /// 창 복제 명령을 구합니다.
        /// </summary>
        public ICommand CloneWindowCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                if (null == this.cloneWindowCommand)
                    this.cloneWindowCommand = new SourceLibrary.DelegateCommand<WindowBase>(p => this.CloneWindow(p), p => this.CanCloneWindow(p));
                return this.cloneWindowCommand;
            }
        }
        /// <summary>
        /// 주어진 창을 복제할 수 있으면 true 를, 그러지 않으면 false 를 리턴합니다.
        /// </summary>
        /// <param name="window">창 객체.</param>
        /// <returns>주어진 창을 복제할 수 있으면 true 를, 그러지 않으면 false 를 리턴합니다.</returns>
        public bool CanCloneWindow(WindowBase window)
        {
            // Cloning is refused while an operation is in progress, as well as for a null window.
            return window != null && false == this.IsInProgress;
        }
        /// <summary>
        /// 주어진 창을 복제합니다.
        /// </summary>
        /// <param name="window">창 객체.</param>
        public void CloneWindow(WindowBase window)
        {
            // A null window throws here, but any other refusal from CanCloneWindow returns
            // silently.
            if (null == window)
                throw new ArgumentNullException("window");
            if (false == this.CanCloneWindow(window))
                return;
            App.CloneWindowAsync(window);
        }
        /// <summary>
        /// 엔진의 사용자 ID 가 바뀌면 호출됩니다.
        /// </summary>
        void ApplyChangedIdentity()
        {
            this.SecurityMode = App.GetSecurityMode();
            var identity = App.Engine.GetIdentity();
            // A null identity counts as not admin.
            this.IsAdmin = (identity != null && identity.IsAdmin) ? true : false;
        }
        /// <summary>
        /// 엔진의 연결 복구 상태가 바뀌면 호출됩니다.
        /// </summary>
        /// <param name="tag">작업 태그 객체.</param>
        void ApplyChangedConnectionRecovery(object tag = null)
        {
            // Any tag that is not a ConnectionRecoveringTag, including null, clears the notice.
            if (tag is ConnectionRecoveringTag)
                this.ConnectionRecoveryInfo = string.Format("{0} - {1}", Properties.Resources.N_Disconnected, ActionIconToolTipViewModel.GetConnectionRecoveryString(tag as ConnectionRecoveringTag));
            else
                this.ConnectionRecoveryInfo = null;
        }
        /// <summary>
        /// 외부 형상 상태가 바뀌면 호출됩니다.
        /// </summary>
        /// <param name="stateType">형상 상태 형식.</param>
        /// <param name="tagType">작업 태그 형식.</param>
        /// <param name="tag">작업 태그 객체.</param>
        protected override void Update(Coolendar2Api.Client.StateType stateType, Coolendar2Api.Client.TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);
            // Only identity and connection-recovery changes affect this view model. All other
            // state types stop after the base update.
            if (Coolendar2Api.Client.StateType.Identity != stateType && Coolendar2Api.Client.StateType.ConnectionRecovery != stateType)
                return;
            // The change is applied later through the dispatcher at Loaded priority, not before
            // Update returns. stateType and tag are captured by the closure.
            this.BeginInvoke(new Action(() =>
            {
                if (Coolendar2Api.Client.StateType.Identity == stateType)
                    this.ApplyChangedIdentity();
                if (Coolendar2Api.Client.StateType.ConnectionRecovery == stateType)
                    this.ApplyChangedConnectionRecovery(tag);
            }), DispatcherPriority.Loaded);
        }
        /// <summary>
        /// 강제 갱신을 수행합니다.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            // Refreshes both values. With no tag, the connection-recovery notice is always
            // cleared.
            this.BeginInvoke(new Action(() =>
            {
                this.ApplyChangedIdentity();
                this.ApplyChangedConnectionRecovery();
            }), DispatcherPriority.Loaded);
        }
        /// <summary>
        /// 창 닫기 요청 이벤트.
        /// </summary>
        public event EventHandler CloseRequested;
        /// <summary>
        /// 창 닫기 요청 이벤트를 발생합니다.
        /// </summary>
        protected virtual void OnCloseRequested()
        {
            // Copied to a local first, so an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var handler = this.CloseRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// 대화 상자 닫기 요청 이벤트.
        /// </summary>
        public event EventHandler<DialogCloseRequestedEventArgs> DialogCloseRequested;
        /// <summary>
        /// 대화 상자 닫기 요청 이벤트를 발생합니다.
        /// </summary>
        /// <param name="dialogResult">대화 상자 결과.</param>
        protected virtual void OnDialogCloseRequested(bool? dialogResult)
        {
            var handler = this.DialogCloseRequested;
            // The arguments are built even when nobody is subscribed.
            var args = new DialogCloseRequestedEventArgs(dialogResult);
            if (handler != null)
                handler(this, args);
        }
        ICommand cloneWindowCommand;
    }
}
