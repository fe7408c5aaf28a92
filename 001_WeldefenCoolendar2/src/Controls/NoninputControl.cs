using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// 사용자의 입력이 불가능한 상태의 Control의 기능을 정의하는 Control의 클래스.
    /// </summary>
    public class NoninputControl : Control
    {
        /// <summary>
        /// Overriding the defaults makes every subclass unfocusable and skipped by Tab unless it
        /// sets these values itself.
        /// </summary>
        static NoninputControl()
        {
            FocusableProperty.OverrideMetadata(typeof(NoninputControl), new FrameworkPropertyMetadata(false));
            IsTabStopProperty.OverrideMetadata(typeof(NoninputControl), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Initialize a new instance of NoninputControl class.
        /// </summary>
        public NoninputControl()
        {
        }
    }
}
