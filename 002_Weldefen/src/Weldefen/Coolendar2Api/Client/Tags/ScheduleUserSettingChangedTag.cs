/*
 * Tag for a changed per-user schedule setting, holding the new setting and whether the change
 * arrived by sync or locally.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class ScheduleUserSettingChangedTag
    {
        public ScheduleUserSettingChangedTag(ScheduleUserSetting target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public ScheduleUserSetting Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
