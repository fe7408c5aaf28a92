/*
 * Holds one public schedule entry as laid out in a week grid: its column, column span, row and
 * whether it joins cells to its left or right. Each of these raises change notification through
 * SetProperty. It also works out whether the entry is shown as all-day, using
 * WeekScheduleViewModel.IsDisplayedAllDay. That answer is cached and cleared by the entry's own
 * PropertyChanged handler.
 */
using System.ComponentModel;
using System.Windows.Threading;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class WeekSchedulePublicScheduleViewModel : PublicScheduleViewModel, IWeekScheduleSchedulableItemViewModel
    {
        private int column;
        private int columnSpan;
        private int row;
        private bool isLeftConnected;
        private bool isRightConnected;
        /// <summary>
        /// Cache behind DisplayedIsAllDay: null means not yet computed or made stale by a change to
        /// a date or to IsAllDay.
        /// </summary>
        private bool? displayedIsAllDay;

        public WeekSchedulePublicScheduleViewModel(Dispatcher dispatcher, Period actualPeriod, PublicSchedule publicSchedule, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected)
            : base(dispatcher, actualPeriod, publicSchedule)
        {
            this.Column = column;
            this.ColumnSpan = columnSpan;
            this.Row = row;
            this.IsLeftConnected = isLeftConnected;
            this.IsRightConnected = isRightConnected;
            // The handler listens only for the date and IsAllDay property names, so the layout
            // assignments above never touch the cache.
            this.PropertyChanged += WeekSchedulePublicScheduleViewModel_PropertyChanged;
        }

        public int Column
        {
            get { return column; }
            set { this.SetProperty(ref column, value, "Column"); }
        }

        public int ColumnSpan
        {
            get { return columnSpan; }
            set { this.SetProperty(ref columnSpan, value, "ColumnSpan"); }
        }

        public int Row
        {
            get { return row; }
            set { this.SetProperty(ref row, value, "Row"); }
        }

        public bool IsLeftConnected
        {
            get { return isLeftConnected; }
            set { this.SetProperty(ref isLeftConnected, value, "IsLeftConnected"); }
        }

        public bool IsRightConnected
        {
            get { return isRightConnected; }
            set { this.SetProperty(ref isRightConnected, value, "IsRightConnected"); }
        }

        public override bool DisplayedIsAllDay
        {
            get
            {
                // Computes only on the first read after construction or after the cache is
                // cleared, so repeated binding reads reuse the stored answer.
                if (!this.displayedIsAllDay.HasValue)
                {
                    this.displayedIsAllDay = WeekScheduleViewModel.IsDisplayedAllDay(this.IsAllDay, this.DisplayedStartDate, this.DisplayedEndDate);
                }
                return this.displayedIsAllDay.Value;
            }
        }

        void WeekSchedulePublicScheduleViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayedStartDate":
                case "DisplayedEndDate":
                case "IsAllDay":
                    // Clearing before raising the event means a listener that reads
                    // DisplayedIsAllDay in response gets a freshly computed value, not the stale
                    // one.
                    this.displayedIsAllDay = null;
                    this.OnPropertyChanged("DisplayedIsAllDay");
                    break;
            }
        }
    }
}
