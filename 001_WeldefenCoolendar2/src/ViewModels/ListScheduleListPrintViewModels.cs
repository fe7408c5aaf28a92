using System;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Represents the area used to separate ListScheduleListPrintGroupHeader.
    /// </summary>
    public class ListScheduleListPrintGroupHeaderSeparatorViewModel : ViewModel
    {
    }

    /// <summary>
    /// Represents the area used to separate ListScheduleListPrint.
    /// </summary>
    public class ListScheduleListPrintSeparatorViewModel : ViewModel
    {
    }

    /// <summary>
    /// Represents the area used to pass the predefined phrase, such as "여기에 항목을 표시됩니다.".
    /// </summary>
    public class ListScheduleListPrintNoItemViewModel : ViewModel
    {
    }

    /// <summary>
    /// Represents the area used to print the group header, such as "2013년 01월 12일 토요일 &lt;설날 새해 첫날&gt;".
    /// </summary>
    public class ListScheduleListPrintGroupHeaderViewModel : ViewModel
    {
        /// <summary>
        /// isHoliday is the caller's holiday flag; the IsHoliday getter also treats every Sunday as
        /// a holiday.
        /// </summary>
        public ListScheduleListPrintGroupHeaderViewModel(DateTime date, bool isHoliday)
        {
            Date = date;
            IsHoliday = isHoliday;
        }

        /// <summary>
        /// Gets the target date being printed.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }
            private set
            {
                // Changing the date also notifies the day-of-week flags and IsHoliday, since they
                // are all computed from it.
                SetProperty<DateTime>(ref date, value, "Date", "IsSaturday", "IsSunday", "IsHoliday");
            }
        }
        private DateTime date;

        public bool IsSaturday
        {
            get
            {
                return Date.DayOfWeek == DayOfWeek.Saturday;
            }
        }

        public bool IsSunday
        {
            get
            {
                return Date.DayOfWeek == DayOfWeek.Sunday;
            }
        }

        public bool IsHoliday
        {
            get
            {
                // A Sunday counts as a holiday even when the stored flag is false.
                return IsSunday || isHoliday;
            }
            private set
            {
                SetProperty<bool>(ref isHoliday, value, "IsHoliday");
            }
        }
        private bool isHoliday;
    }
}
