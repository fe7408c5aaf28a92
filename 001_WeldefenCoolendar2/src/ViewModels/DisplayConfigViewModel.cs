/*
 * Binds six display counts to the server's config for this page. Loading asks the engine for the
 * config and gives ConfigViewModel.EndLoad an apply step that sets each property through its
 * public setter, so the setters' dirty marking is held back while applying and the page starts
 * clean. Later edits mark it dirty, and the two check-box properties are views over the nullable
 * move counts. Saving copies the six values into a new DataDisplayConfig, checks it locally and
 * sends it, and done reaches ConfigViewModel's save callback on both success and failure.
 */
using System;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The display page: the user's DataDisplayConfig on the server (the days the list shows around
    /// the base date, the weeks before and after it, how far previous and next move).
    /// </summary>
    public class DisplayConfigViewModel : ConfigViewModel
    {
        private int dayCountBeforeBaseDate;
        private int dayCountAfterBaseDate;
        private int ratioBeforeBase;
        private int ratioAfterBase;
        private int? dayCountForMove;
        private int? weekCountForMove;

        public DisplayConfigViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public int DayCountBeforeBaseDate
        {
            get { return this.dayCountBeforeBaseDate; }
            // SetEditedProperty marks the page dirty only when the value actually changes, and not
            // during EndLoad's apply step. Each count setter below follows the same pattern.
            set { this.SetEditedProperty(ref this.dayCountBeforeBaseDate, value, "DayCountBeforeBaseDate"); }
        }

        public int DayCountAfterBaseDate
        {
            get { return this.dayCountAfterBaseDate; }
            set { this.SetEditedProperty(ref this.dayCountAfterBaseDate, value, "DayCountAfterBaseDate"); }
        }

        public int RatioBeforeBase
        {
            get { return this.ratioBeforeBase; }
            set { this.SetEditedProperty(ref this.ratioBeforeBase, value, "RatioBeforeBase"); }
        }

        public int RatioAfterBase
        {
            get { return this.ratioAfterBase; }
            set { this.SetEditedProperty(ref this.ratioAfterBase, value, "RatioAfterBase"); }
        }

        /// <summary>
        /// Null: previous and next move by the days shown.
        /// </summary>
        public int? DayCountForMove
        {
            get { return this.dayCountForMove; }
            // This setter also notifies IsDayMovedByDisplayedContent, which is computed from this
            // value, so its check box follows a change made here or by a load.
            set { this.SetEditedProperty(ref this.dayCountForMove, value, "DayCountForMove", "IsDayMovedByDisplayedContent"); }
        }

        /// <summary>
        /// Null: previous and next move by the weeks shown.
        /// </summary>
        public int? WeekCountForMove
        {
            get { return this.weekCountForMove; }
            set { this.SetEditedProperty(ref this.weekCountForMove, value, "WeekCountForMove", "IsWeekMovedByDisplayedContent"); }
        }

        /// <summary>
        /// Unchecking it starts from a one-day move.
        /// </summary>
        public bool IsDayMovedByDisplayedContent
        {
            get { return this.DayCountForMove == null; }
            // Checking the box sets null. Unchecking keeps an existing count: null becomes 1, but
            // 3 stays 3, so SetEditedProperty sees no change and the page is not marked dirty.
            set { this.DayCountForMove = value ? (int?)null : (this.DayCountForMove ?? 1); }
        }

        public bool IsWeekMovedByDisplayedContent
        {
            get { return this.WeekCountForMove == null; }
            // Weeks follow the same rule: null when checked, otherwise the current week count or
            // 1.
            set { this.WeekCountForMove = value ? (int?)null : (this.WeekCountForMove ?? 1); }
        }

        protected override string FailedToSaveMessage
        {
            get { return Resources.S_FailedToSaveDisplayConfig; }
        }

        protected override void LoadCoreAsync(bool forceRefresh)
        {
            // forceRefresh goes to the engine unchanged. e.Result is read only inside apply, which
            // EndLoad runs only when e.Error is null.
            App.Engine.GetDataDisplayConfigAsync(e => this.EndLoad(e.Error, () =>
            {
                this.DayCountBeforeBaseDate = e.Result.DayCountBeforeBaseDate;
                this.DayCountAfterBaseDate = e.Result.DayCountAfterBaseDate;
                this.RatioBeforeBase = e.Result.RatioBeforeBase;
                this.RatioAfterBase = e.Result.RatioAfterBase;
                // A null from the server leaves the move check box checked, because both
                // properties read this one value.
                this.DayCountForMove = e.Result.DayCountForMove;
                this.WeekCountForMove = e.Result.WeekCountForMove;
            }), forceRefresh);
        }

        /// <summary>
        /// Counts the server would refuse (DataDisplayConfig.ValidateCounts) fail here, unsent.
        /// </summary>
        protected override void SaveCoreAsync(Action<AsyncEndedEventArgs> done)
        {
            // The config is built from the current property values, so a save sends whatever the
            // page shows, edited or not.
            var config = new DataDisplayConfig(true)
            {
                DayCountBeforeBaseDate = this.DayCountBeforeBaseDate,
                DayCountAfterBaseDate = this.DayCountAfterBaseDate,
                RatioBeforeBase = this.RatioBeforeBase,
                RatioAfterBase = this.RatioAfterBase,
                DayCountForMove = this.DayCountForMove,
                WeekCountForMove = this.WeekCountForMove,
            };
            try
            {
                config.ValidateCounts();
            }
            catch (ArgumentException ex)
            {
                // done is called at once on the calling thread. ConfigViewModel moves it to the
                // dispatcher, shows the failure message followed by ex.Message, and keeps the page
                // dirty.
                done(new AsyncEndedEventArgs(ex));
                return;
            }
            // On success, ConfigViewModel clears IsDirty when done reports back.
            App.Engine.SetDataDisplayConfigAsync(config, done);
        }
    }
}
