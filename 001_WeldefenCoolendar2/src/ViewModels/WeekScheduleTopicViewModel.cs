/*
 * Describes one topic placed in the week grid: its column, span, row and left or right connection
 * flags come from the constructor and can later be set as notifying properties. The displayed name
 * and the displayed all-day flag are computed on first read and cached. The view model subscribes
 * to its own PropertyChanged event to clear those caches and raise the matching names when their
 * inputs change. The two static helpers compute the same values from plain arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class WeekScheduleTopicViewModel : TopicViewModel, IWeekScheduleSchedulableItemViewModel
    {
        #region Private variables

        int column;

        int columnSpan;

        int row;

        bool isLeftConnected, isRightConnected;

        /// <summary>
        /// A null value means not yet computed; DisplayedIsAllDay fills it on first read.
        /// </summary>
        bool? displayedIsAllDay;

        /// <summary>
        /// A null value means not yet computed, or that no name could be produced.
        /// </summary>
        string displayedName;

        #endregion

        #region Ctors

        public WeekScheduleTopicViewModel(Dispatcher dispatcher, Period actualPeriod, Topic topic, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected)
            : base(dispatcher, actualPeriod, topic)
        {
            this.Column = column;
            this.ColumnSpan = columnSpan;
            this.Row = row;
            this.IsLeftConnected = isLeftConnected;
            this.IsRightConnected = isRightConnected;

            this.PropertyChanged += new PropertyChangedEventHandler(this.WeekScheduleTopicViewModel_PropertyChanged);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only Meeting, HandlingDocuments, Report and Event build a user list; every other type,
        /// or an empty user list, returns null. For example, users A with id 1 and B with id 2 give
        /// "A(1), B(2)".
        /// </summary>
        public static string ToDisplayedName(TopicType type, IEnumerable<UserViewModel> users)
        {
            if (users == null)
            {
                throw new ArgumentNullException("users");
            }

            switch (type)
            {
                case TopicType.Meeting:
                case TopicType.HandlingDocuments:
                case TopicType.Report:
                case TopicType.Event:
                    if (users.Any())
                    {
                        var sb = new StringBuilder();
                        foreach (var user in users)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }
                            sb.Append(user.Name);
                            sb.Append("(");
                            sb.Append(user.Id);
                            sb.Append(")");
                        }
                        return sb.ToString();
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Meetings and document handling are never shown as all-day. Every other type defers to
        /// WeekScheduleViewModel.IsDisplayedAllDay with the flag and the dates.
        /// </summary>
        public static bool GetDisplayedIsAllDay(TopicType topicType, bool isAllDay, DateTime startDate, DateTime endDate)
        {
            switch (topicType)
            {
                case TopicType.Meeting:
                case TopicType.HandlingDocuments:
                    return false;
                default:
                    return WeekScheduleViewModel.IsDisplayedAllDay(isAllDay, startDate, endDate);
            }
        }

        public int Column
        {
            get { return this.column; }
            set { this.SetProperty(ref this.column, value, new[] { "Column" }); }
        }

        public int ColumnSpan
        {
            get { return this.columnSpan; }
            set { this.SetProperty(ref this.columnSpan, value, new[] { "ColumnSpan" }); }
        }

        public int Row
        {
            get { return this.row; }
            set { this.SetProperty(ref this.row, value, new[] { "Row" }); }
        }

        public bool IsLeftConnected
        {
            get { return this.isLeftConnected; }
            set { this.SetProperty(ref this.isLeftConnected, value, new[] { "IsLeftConnected" }); }
        }

        public bool IsRightConnected
        {
            get { return this.isRightConnected; }
            set { this.SetProperty(ref this.isRightConnected, value, new[] { "IsRightConnected" }); }
        }

        public override bool DisplayedIsAllDay
        {
            get
            {
                // Uses the displayed dates rather than the stored ones, so the result matches what
                // the grid shows.
                if (!this.displayedIsAllDay.HasValue)
                {
                    this.displayedIsAllDay = WeekScheduleTopicViewModel.GetDisplayedIsAllDay(this.Type, this.IsAllDay, this.DisplayedStartDate, this.DisplayedEndDate);
                }
                return this.displayedIsAllDay.Value;
            }
        }

        public override string DisplayedName
        {
            get
            {
                if (this.displayedName == null)
                {
                    this.displayedName = WeekScheduleTopicViewModel.ToDisplayedName(this.Type, this.UserCollectionView.Cast<UserViewModel>());
                    // Falls back to the base name when ToDisplayedName gives null. If the base
                    // name is also null, the cache stays empty and the name is recomputed on the
                    // next read.
                    if (this.displayedName == null)
                    {
                        this.displayedName = base.DisplayedName;
                    }
                }
                return this.displayedName;                
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Raising DisplayedIsAllDay or DisplayedName re-enters this handler, but those names match
        /// no case, so there is no loop.
        /// </summary>
        void WeekScheduleTopicViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayedStartDate":
                case "DisplayedEndDate":
                case "IsAllDay":
                    this.displayedIsAllDay = null;
                    this.OnPropertyChanged(new[] { "DisplayedIsAllDay" });
                    break;
                case "Type":
                    // A change of Type can switch both the naming rule and the all-day rule, so
                    // both caches are cleared.
                    this.displayedName = null;
                    this.displayedIsAllDay = null;
                    this.OnPropertyChanged(new[] { "DisplayedName", "DisplayedIsAllDay" });
                    break;
            }
        }

        #endregion
    }
}
