/*
 * Models one topic as a row in a schedule list for a given Date. Its display strings (all-day
 * flag, period text, time text, repeat text and user-oriented name) are computed on first read and
 * cached in nullable fields. Its own PropertyChanged handler clears each cache and re-raises the
 * derived property whenever one of that cache's inputs changes. Long-service topics are formatted
 * as a year count relative to KeyDate. Other types reuse the formatting of
 * ListScheduleScheduleViewModel. Colour editing goes through a lazily created command that passes
 * this single item to ListScheduleViewModel helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Weldefen.Coolendar2.Properties;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    public class ListScheduleTopicViewModel : TopicViewModel, IListScheduleItemViewModel
    {
        /// <summary>
        /// The list date this row is shown under, which can differ from the topic's own start and
        /// end dates.
        /// </summary>
        private DateTime date;
        private bool isLastFilterSatisfiedItemInGroup;

        public ListScheduleTopicViewModel(Dispatcher dispatcher, DateTime date, Period actualPeriod, Topic topic)
            : base(dispatcher, actualPeriod, topic)
        {
            // The handler is attached before Date is assigned, so setting Date goes through the
            // same cache-invalidation path as any later change.
            PropertyChanged += new PropertyChangedEventHandler(ListScheduleTopicViewModel_PropertyChanged);

            this.Date = date;
        }

        /// <summary>
        /// Static and driven only by its arguments, so callers can format a topic without building
        /// a view model.
        /// </summary>
        public static String ToDisplayedPeriodText(TopicType type, Boolean isAllDay, DateTime displayedStartDate, DateTime displayedEndDate, DateTime date, DateTime keyDate)
        {
            if (type == TopicType.LongService)
            {
                // For long-service topics the count is the difference in calendar years only; a
                // Date in year N+10 with a KeyDate in year N gives 10, whatever the month and day.
                return String.Format(Resources.ListScheduleTopicViewModel_Format_N_LongService, date, date.Year - keyDate.Year);
            }
            else
            {
                return ListScheduleScheduleViewModel.ToDisplayedPeriodText(isAllDay, displayedStartDate, displayedEndDate, date);
            }
        }

        public static String ToDisplayedTimeText(TopicType type, Boolean isAllDay, Boolean isAnniversary, Boolean isHoliday, DateTime displayedStartDate, DateTime date, DateTime keyDate)
        {
            if (type == TopicType.LongService)
            {
                // Uses the same year-difference rule as the period text, so both parts of the row
                // show the same count.
                return String.Format(Resources.ListScheduleTopicViewModel_N_TheNthAnniversary, date.Year - keyDate.Year);
            }
            else
            {
                return ListScheduleScheduleViewModel.ToDisplayedTimeText(isAllDay, isAnniversary, isHoliday, displayedStartDate, date);
            }
        }

        /// <summary>
        /// Throws when users is null even if the fallback name would be enough.
        /// </summary>
        public static String ToUserOrientedDisplayedName(TopicType type, IEnumerable<UserViewModel> users, String displayedName)
        {
            if (users == null)
            {
                throw new ArgumentNullException("users");
            }

            // A null result from the week-view helper for this type and user set falls back to the
            // caller's displayedName.
            return WeekScheduleTopicViewModel.ToDisplayedName(type, users) ?? displayedName;
        }
        
        #region Bound properties

        public DateTime Date
        {
            get
            {
                return this.date;
            }
            set
            {
                this.SetProperty(ref this.date, value, "Date");
            }
        }

        public bool IsLastFilterSatisfiedItemInGroup
        {
            get
            {
                return this.isLastFilterSatisfiedItemInGroup;
            }
            set
            {                
                this.SetProperty(ref this.isLastFilterSatisfiedItemInGroup, value, "IsLastFilterSatisfiedItemInGroup");
            }
        }


        /// <summary>
        /// Null means not computed yet; the handler resets it to null when Date,
        /// DisplayedStartDate, DisplayedEndDate or IsAllDay changes.
        /// </summary>
        private Boolean? displayedIsAllDay = null;
        public override Boolean DisplayedIsAllDay
        {
            get
            {
                if (this.displayedIsAllDay == null)
                {
                    // Whether the row counts as all-day depends on the list Date as well as the
                    // topic's range and flag.
                    this.displayedIsAllDay = ListScheduleViewModel.IsDisplayedAllDay(this.IsAllDay, this.DisplayedStartDate, this.DisplayedEndDate, this.Date);
                }
                return this.displayedIsAllDay.Value;
            }
        }

        private String displayedPeriodText = null;
        /// <summary>
        /// 일자 부분에 표시할 텍스트
        /// </summary>
        public String DisplayedPeriodText
        {
            get
            {
                if (this.displayedPeriodText == null)
                {
                    // The inputs here match the period-text case list in the handler; an input
                    // added here must also be added there, or the cached text goes stale.
                    this.displayedPeriodText = ToDisplayedPeriodText(this.Type, this.IsAllDay, this.DisplayedStartDate, this.DisplayedEndDate, this.Date, this.KeyDate);
                }

                return this.displayedPeriodText;
            }
        }

        private String displayedTimeText = null;
        /// <summary>
        /// 시간 부분에 표시할 텍스트
        /// </summary>
        public String DisplayedTimeText
        {
            get
            {
                if (this.displayedTimeText == null)
                {
                    // The inputs here match the time-text case list in the handler, and the two
                    // must stay in step.
                    this.displayedTimeText = ToDisplayedTimeText(this.Type, this.IsAllDay, this.IsAnniversary, this.IsHoliday, this.DisplayedStartDate, this.Date, this.KeyDate);
                }

                return displayedTimeText;
            }
        }

        private String displayedRepeatString = null;
        public String DisplayedRepeatString
        {
            get
            {
                if (this.displayedRepeatString == null)
                {
                    // Depends only on RepeatString, so only that property clears this cache.
                    this.displayedRepeatString = ListScheduleScheduleViewModel.ToDisplayedRepeatString(this.RepeatString);
                }
                return this.displayedRepeatString;
            }
        }

        private string userOrientedDisplayedName = null;
        public String UserOrientedDisplayedName
        {
            get
            {
                if (this.userOrientedDisplayedName == null)
                {
                    // Reads the users through UserCollectionView, so the order comes from that
                    // view.
                    this.userOrientedDisplayedName = ToUserOrientedDisplayedName(this.Type, this.UserCollectionView.Cast<UserViewModel>(), this.DisplayedName);
                }
                return this.userOrientedDisplayedName;
            }
        }

        #endregion

        #region View logic method

        /// <summary>
        /// Each switch is separate so that one property name can clear several caches; for example,
        /// "Date" resets the all-day, period and time caches in turn. Each cache is cleared before
        /// the change is raised, so a binding that reads the property again gets a fresh value.
        /// </summary>
        private void ListScheduleTopicViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Date":
                case "DisplayedStartDate":
                case "DisplayedEndDate":
                case "IsAllDay":
                    {
                        this.displayedIsAllDay = null;
                        this.OnPropertyChanged("DisplayedIsAllDay");
                    }
                    break;
            }

            switch (e.PropertyName)
            {
                case "Date":
                case "Type":
                case "KeyDate":
                case "DisplayedStartDate":
                case "DisplayedEndDate":
                case "IsAllDay":
                    {
                        this.displayedPeriodText = null;
                        this.OnPropertyChanged("DisplayedPeriodText");
                    }
                    break;
            }

            switch (e.PropertyName)
            {
                case "Type":
                case "Date":
                case "KeyDate":
                case "IsAnniversary":
                case "IsHoliday":
                case "DisplayedStartDate":
                case "IsAllDay":
                    {
                        this.displayedTimeText = null;
                        this.OnPropertyChanged("DisplayedTimeText");
                    }
                    break;
            }

            switch (e.PropertyName)
            {
                case "RepeatString":
                    this.displayedRepeatString = null;
                    this.OnPropertyChanged("DisplayedRepeatString");
                    break;
            }

            switch (e.PropertyName)
            {
                // Type decides whether the user-based name or DisplayedName is used, so a change
                // of type clears this cache.
                case "Type":
                    this.userOrientedDisplayedName = null;
                    this.OnPropertyChanged("UserOrientedDisplayedName");
                    break;
            }

            
        }

        #endregion

        #region EditColor

        /// <summary>
        /// Created on first access to EditColorCommand and reused after that.
        /// </summary>
        DelegateCommand editColorCommand;

        public ICommand EditColorCommand
        {
            get
            {
                if (this.editColorCommand == null)
                {

                    this.editColorCommand = new DelegateCommand(
                        new Action(this.EditColor),
                        new Func<Boolean>(this.CanEditColor));
                }

                return this.editColorCommand;
            }
        }

        public Boolean CanEditColor()
        {
            // Wraps this item in a one-element array so it can use the same list-level check as a
            // multi-item selection.
            return ListScheduleViewModel.CanEditItemColor(this.Dispatcher, new SchedulableItemViewModel[]{this});
        }

        public void EditColor()
        {
            // Uses the same list-level helper with a one-element array.
            ListScheduleViewModel.EditItemColor(this.Dispatcher, new SchedulableItemViewModel[] { this });
        }

        #endregion

        protected override Boolean IsPropertyAffectingUpdateDate(String propertyName)
        {
            // The comparison ignores case, so any spelling of the name in another case is excluded
            // too.
            foreach(String propName in new String[]{
                "IsLastFilterSatisfiedItemInGroup"})
            {
                if (String.Compare(propName, propertyName, true) == 0)
                {
                    // Changes to this grouping flag are reported as not affecting the update date;
                    // every other name is decided by the base class.
                    return false;
                }
            }
            return base.IsPropertyAffectingUpdateDate(propertyName);
        }
    }
}
