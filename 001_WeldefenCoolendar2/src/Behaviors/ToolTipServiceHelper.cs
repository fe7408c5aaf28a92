using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// 비동기 Loading을 지원하는 툴팁의 생명 주기를 제어하는 메서드를 제공한다.
    /// 자세한 사용 예가 필요한 경우 그 구현된 소스를 참조해도 좋다.
    /// </summary>
    /// <remarks>
    /// <pre>
    /// 생명주기는 다음과 같다.
    ///   1. 비동기 툴팁의 load callback을 <c>Action&lt;ToolTipServiceHelper, LoadToolTipAsyncContext&gt;</c> 형식으로 정의한다.
    ///     load 되는 중에 생명 주기가 꼬이는 것을 방지하기 위해 비동기 툴팁은 모두 <see cref="Weldefen.Coolendar2.Behaviors.LoadToolTipAsyncContext"/> 형식을 이용한다.
    ///   2. <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper"/>를 생성한다.
    ///   3. 툴팁에 관련된 값이 바뀔 때 <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper.InvalidateToolTip"/>를 호출한다.
    /// 툴팁의 생명 주기의 규약(Contract)은 다음과 같다.
    ///   1. <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper"/>를 생성할 때 load callback을 전달하여야 한다.
    ///   2. <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper.InvalidateToolTip"/>가 호출된 후 툴팁이 열릴 때에만 load callback이 호출된다.
    ///   3. load callback은 Succeed 또는 Abort를 호출하여 끝내야 한다. Abort에서 keepInvalidated가 true이면 다음에 툴팁이 열릴 때 다시 load 된다.
    /// </pre>
    /// </remarks>
    public class ToolTipServiceHelper
    {
        /// <summary>
        /// Starts true so the first opening always loads.
        /// </summary>
        private bool isToolTipInvalidated = true;

        /// <summary>
        /// Initialize a new instance of <see cref="Weldefen.Coolendar2.Behaviors.ToolTipServiceHelper"/> class.
        /// </summary>
        /// <param name="target">툴팁이 부착될 대상.</param>
        /// <param name="loadToolTipAsyncAction">툴팁을 비동기로 load 하는 callback.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="target"/> 또는 <paramref name="loadToolTipAsyncAction"/>가 null인 경우.</exception>
        public ToolTipServiceHelper(FrameworkElement target, Action<ToolTipServiceHelper, LoadToolTipAsyncContext> loadToolTipAsyncAction)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (loadToolTipAsyncAction == null)
            {
                throw new ArgumentNullException("loadToolTipAsyncAction");
            }

            // The subscription lives as long as the target, and the helper is kept reachable
            // through it.
            target.ToolTipOpening += Target_ToolTipOpening;
            // The loading text is set at once, so the tooltip opens at all before any data has
            // loaded.
            target.ToolTip = Properties.Resources.ToolTipService_N_Loading;

            Target = target;
            LoadToolTipAsyncAction = loadToolTipAsyncAction;
        }

        /// <summary>
        /// Appends items separated by three spaces and starts a new line once a line reaches 40
        /// characters. For example, three 18-character names give 21, then 42, so the third starts
        /// a new line. Trailing spaces are trimmed at the end.
        /// </summary>
        public static void AppendValuesWithSeparator<T>(StringBuilder buffer, IEnumerable<T> items, Action<T> appendItem)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (appendItem == null)
            {
                throw new ArgumentNullException("appendItem");
            }

            // An empty sequence leaves the buffer untouched, so the trim below does not remove
            // spaces that were already there.
            if (!items.Any())
            {
                return;
            }

            var lineLength = 0;

            foreach (var item in items)
            {
                // 한줄의 개수.
                if (lineLength >= 40)
                {
                    buffer.AppendLine();
                    lineLength = 0;
                }
                var previousLength = buffer.Length;
                appendItem(item);
                buffer.Append("   ");
                // The counted length includes the three separator spaces.
                lineLength += buffer.Length - previousLength;
            }
            
            buffer.RTrim();
        }

        public FrameworkElement Target { get; private set; }

        private Action<ToolTipServiceHelper, LoadToolTipAsyncContext> LoadToolTipAsyncAction { get; set; }

        /// <summary>
        /// Invalidate binded element's ToolTip. 
        /// This method should be called in Input Binding property change event. (collection item's change event is also included.)
        /// </summary>
        public void InvalidateToolTip()
        {
            isToolTipInvalidated = true;
        }

        private void Target_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (!isToolTipInvalidated)
            {
                return;
            }
            // The flag is cleared before loading, so a second opening during the load does not
            // start another request; only an abort with keepInvalidated sets it again.
            isToolTipInvalidated = false;

            var self = this;
            LoadToolTipAsyncAction(this, new LoadToolTipAsyncContext(Target, delegate(bool keepInvalidated)
            {
                if (keepInvalidated)
                {
                    // Through the context's callback, a key change during loading makes the next
                    // opening reload.
                    self.isToolTipInvalidated = true;
                }
            }));
        }
    }
}
