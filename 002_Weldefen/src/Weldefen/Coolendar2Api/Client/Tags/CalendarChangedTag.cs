using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// A calendar was added or changed; IsSync when the change arrived by sync.
    /// </summary>
    public class CalendarChangedTag
    {
        public CalendarChangedTag(Calendar target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public Calendar Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
