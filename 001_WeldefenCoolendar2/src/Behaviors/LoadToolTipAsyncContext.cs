using System;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper"/>의 비동기 Loading callback에 사용될 Context 형식이다.
    /// 툴팁의 draw에 사용되는 기본 정보를 담고 있으며 편의상 자주 사용되는 메서드들을 제공한다.
    /// 툴팁의 생명 주기와 그에 관한 규약은 <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper"/>를 참조한다.
    /// </summary>
    public class LoadToolTipAsyncContext
    {
        private StringBuilder toolTipBuffer;

        /// <summary>
        /// <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper"/>의 비동기 Loading callback에 사용될 Context 형식의 새 인스턴스.
        /// </summary>
        /// <param name="target">툴팁이 부착된 대상.</param>
        /// <param name="callback">Callback 함수.</param>
        public LoadToolTipAsyncContext(FrameworkElement target, Action<bool> callback)
        {
            Target = target;
            Callback = callback;
            // Each new load resets the tooltip to the loading text, which Abort later uses to
            // decide whether to replace it or append to it.
            Target.ToolTip = Properties.Resources.ToolTipService_N_Loading;
        }

        /// <summary>
        /// 툴팁이 부착된 대상.
        /// </summary>
        public FrameworkElement Target { get; private set; }

        private Action<bool> Callback { get; set; }

        /// <summary>
        /// 출력 대상 문자열 버퍼.
        /// </summary>
        public StringBuilder ToolTipBuffer
        {
            // The buffer is created lazily and belongs to a single load, so each load starts
            // empty.
            get
            {
                if (toolTipBuffer == null)
                {
                    toolTipBuffer = new StringBuilder();
                }
                return toolTipBuffer;
            }
        }

        /// <summary>
        /// Target.Dispatcher.BeginInvoke 메서드를 wrapping한 메서드.
        /// </summary>
        /// <param name="action">작업.</param>
        /// <param name="priority">Dispatcher.BeginInvoke 메서드의 priority 매개변수.</param>
        /// <param name="args">Dispatcher.BeginInvoke 메서드의 args 매개변수.</param>
        public void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Loaded, params object[] args)
        {
            // The default Loaded priority runs results after layout-level work, and the same
            // priority is passed explicitly by the callers.
            Target.Dispatcher.BeginInvoke(action, priority, args);
        }

        /// <summary>
        /// Target.Dispatcher.Invoke 메서드를 wrapping한 메서드.
        /// </summary>
        /// <param name="action">작업.</param>
        /// <param name="priority">Dispatcher.Invoke 메서드의 priority 매개변수.</param>
        /// <param name="args">Dispatcher.Invoke 메서드의 args 매개변수.</param>
        public void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Loaded, params object[] args)
        {
            Target.Dispatcher.Invoke(action, priority, args);
        }

        /// <summary>
        /// <see cref="System.Windows.FrameworkElement.ToolTip"/>을 <see cref="Weldefen.Coolendar2.Behaviors.LoadToolTipAsyncContext.ToolTipBuffer"/> 값으로 설정한다.
        /// </summary>
        public void ApplyToolTipBuffer()
        {
            Target.ToolTip = ToolTipBuffer.ToString();
        }

        /// <summary>
        /// <see cref="System.Windows.FrameworkElement.ToolTip"/>을 <paramref name="value"/> 값으로 설정한다.
        /// </summary>
        public void SetToolTip(string value)
        {
            
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            
            Target.ToolTip = value;
        }

        /// <summary>
        /// 요청 된 Key와 최근 Key를 비교한다. 만일 다를 경우 오류 메시지를 출력하고 abort를 호출한다.
        /// </summary>
        /// <returns>동일한 지 여부.</returns>
        public bool CheckKeyConsistency(int previousKey, int newKey)
        {
            if (previousKey != newKey)
            {
                // Aborts with keepInvalidated true, so the next opening loads the new key.
                Abort(string.Format(Properties.Resources.ToolTipService_S_TheKeyIsChangedToTheKeyInLoading, previousKey, newKey), true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 비동기 작업의 결과를 확인한다. 실패한 경우 abort를 호출한다.
        /// </summary>
        /// <returns>정상적인지 여부.</returns>
        public bool CheckAsyncEndedArgs(Coolendar2Api.Client.AsyncEndedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // A failed call aborts without keeping the tooltip stale, so it is not retried until a
            // property changes again.
            if (!e.IsSuccess)
            {
                Abort(e.Error);
                return false;
            }
            return true;
        }

        public void AbortByInvalidKey(string name, int key)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Abort(string.Format(Properties.Resources.ToolTipService_S_TheNameOfTheKeyIsNotValid, name, key));
        }

        public void Abort(string errorMessage, bool keepInvalidated = false)
        {
            if (errorMessage == null)
            {
                throw new ArgumentNullException("errorMessage");
            }

            Abort(new Exception(errorMessage), keepInvalidated);
        }

        public void Abort(Exception e, bool keepInvalidated = false)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            var messageToolTip = string.Format("{0}:\n - {1}", Properties.Resources.ToolTipService_S_ErrorOccurred, e.Message);

            var currentToolTip = Target.ToolTip;
            // While only the loading text is shown, the error replaces it; after partial content
            // it is appended, so what loaded stays visible.
            if (currentToolTip == null || currentToolTip.ToString() == Properties.Resources.ToolTipService_N_Loading)
            {
                Target.ToolTip = messageToolTip;
            }
            else
            {
                Target.ToolTip = currentToolTip.ToString() + "\n\n" + messageToolTip;
            }

            // Every abort completes the load through the callback; callers must return right
            // after, without also calling Succeed.
            Callback(keepInvalidated);
        }

        public void Succeed()
        {
            // Success never leaves the tooltip stale, so it is not reloaded until
            // InvalidateToolTip is called.
            Callback(false);
        }
    }
}
