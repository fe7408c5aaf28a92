/*
 * Carries a list of calendars, each with an optional user setting, as a drag payload that can be
 * serialized. GetObjectData writes a count plus one string per entry under the key "Value"
 * followed by its index. The serialization constructor reads that count back, sizes an array from
 * it and parses each string in the same index order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.DataContracts;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Globalization;
using Calendar = Weldefen.Coolendar2Api.DataContracts.Calendar;

namespace Weldefen.Coolendar2.DragContexts
{
    #region Calendar

    [Serializable]
    public class CalendarDragContext : DragContext
    {
        public static string Format = "{494DCBAB-0551-43aa-98FD-959D8250191F}";

        internal CalendarDragContext(IList<CalendarInfo> calendarInfos)
        {
            CalendarInfos = calendarInfos;
        }

        internal CalendarDragContext(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The array's length comes from the stored count and becomes the loop bound below, so
            // the list has a fixed size after deserialization.
            CalendarInfos = new CalendarInfo[info.GetInt32("Count")];
            for (int i = 0; i < CalendarInfos.Count; i++)
            {
                CalendarInfos[i] = DragContext.ParseDataContract<CalendarInfo>(info.GetString("Value" + i));
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The count must be written first so the constructor can size its array; these keys
            // must match the ones read there.
            info.AddValue("Count", CalendarInfos.Count);
            for (int i = 0; i < CalendarInfos.Count; i++)
            {
                info.AddValue("Value" + i, DragContext.SerializeDataContract<CalendarInfo>(CalendarInfos[i]));
            }
        }

        public IList<CalendarInfo> CalendarInfos { get; private set; }

        #region Calendar Info
        [DataContractAttribute]
        public class CalendarInfo
        {
            public CalendarInfo(Calendar calendar, CalendarUserSetting calendarUserSetting = null)
            {
                // A calendar is required, while the user setting may stay null.
                if (calendar == null) throw new ArgumentNullException("calendar");
                Calendar = calendar;
                CalendarUserSetting = calendarUserSetting;
            }

            [DataMemberAttribute]
            public Calendar Calendar { get; private set; }

            [DataMemberAttribute]
            public CalendarUserSetting CalendarUserSetting { get; private set; }
        }
        #endregion
    }
    #endregion
}
