using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// ToolTipServiceHelper의 서브 클래스로서 App.EngineStateChanged 이벤트를 받을 때 대응하는 기능을 포함한다.
    /// </summary>
    public class UpdatableToolTipServiceHelper : ToolTipServiceHelper, IWeakEventListener
    {
        /// <summary>
        /// Ensures the engine-state listener is registered only once, lazily, on the first opening.
        /// </summary>
        private bool isFirstToolTipOpening = true;

        /// <summary>
        /// Initialize a new instance of UpdatableToolTipServiceHelper class.
        /// </summary>
        /// <param name="target">툴팁이 부착될 대상.</param>
        /// <param name="loadToolTipAsyncAction">툴팁을 비동기로 load 하는 callback.</param>
        /// <param name="updataAction">EngineStateChanged 이벤트를 받을 때 호출될 callback.</param>
        public UpdatableToolTipServiceHelper(FrameworkElement target, Action<ToolTipServiceHelper, LoadToolTipAsyncContext> loadToolTipAsyncAction, Action<UpdatableToolTipServiceHelper, StateType, TagType, object> updataAction)
            : base(target, loadToolTipAsyncAction)
        {
            if (updataAction == null)
            {
                throw new ArgumentNullException("updataAction");
            }

            UpdateAction = updataAction;
            // The base class has its own private opening handler; this one only adds the listener
            // registration and both run on every opening.
            target.ToolTipOpening += Target_ToolTipOpening;
        }

        private Action<UpdatableToolTipServiceHelper, StateType, TagType, object> UpdateAction { get; set; }

        /// <summary>
        /// EngineStateChanged 이벤트를 기존의 UpdateAction로 전달한다.
        /// </summary>
        /// <param name="managerType">이벤트를 보낸 WeakEventManager의 형식.</param>
        /// <param name="sender">이벤트를 보낸 개체.</param>
        /// <param name="e">이벤트 데이터.</param>
        /// <returns>이벤트를 처리했는지 여부.</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only the engine-state manager's events are forwarded; returning false for others is
            // what the weak-event pattern expects.
            if (managerType == typeof(App.EngineStateChangedWeakEventManager))
            {
                var ee = (StateChangedEventArgs)e;
                UpdateAction(this, ee.StateType, ee.TagType, ee.Tag);
                return true;
            }

            return false;
        }

        private void Target_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // 최초 ToolTipOpening 실행시에만 EngineStateChanged WeakEvent 등록한다.
            if (isFirstToolTipOpening)
            {
                // Registered through a weak event, so the listener does not keep the helper alive.
                App.AddEngineStateChangedEventListener(this);
                isFirstToolTipOpening = false;
            }
        }
    }
}
