/*
 * Tag for a changed calendar user setting, holding the new setting and whether the change arrived
 * by sync or locally.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class CalendarUserSettingChangedTag
    {
        public CalendarUserSettingChangedTag(CalendarUserSetting target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public CalendarUserSetting Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
