/*
 * Edits the signed-in user's public schedule settings kept on the server: whether public schedules
 * are shown at all, and a choice and color per public calendar. Loading fetches the config first
 * and the public calendar list second. It then builds one view model per calendar, paired with
 * that calendar's saved setting, and a culture list drawn from the calendars. Saving rebuilds the
 * settings from those view models and appends the settings of calendars absent from the list, so
 * those are written back unchanged. Color edits take a separate static path: they fetch the config
 * again, set the color and write it straight back, apart from the page's Save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The public schedule page: whether public schedules are shown, and which public calendars,
    /// chosen among those of a culture (the user's PublicScheduleConfig on the server). A
    /// calendar's color is saved at once.
    /// </summary>
    public class PublicScheduleConfigViewModel : ConfigViewModel
    {
        private bool isInUse;
        private CultureSelectorItemViewModel selectedCulture;
        /// <summary>
        /// Settings whose calendar key matched no loaded calendar. They start empty, so a save
        /// before any load appends nothing.
        /// </summary>
        private IList<PublicCalendarUserSetting> otherPublicCalendarUserSettings = new PublicCalendarUserSetting[0];

        public PublicScheduleConfigViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.Cultures = new ObservableCollection<CultureSelectorItemViewModel>();
            this.PublicCalendars = new ObservableCollection<PublicScheduleConfigPublicCalendarViewModel>();
        }

        public bool IsInUse
        {
            get { return this.isInUse; }
            set { this.SetEditedProperty(ref this.isInUse, value, "IsInUse"); }
        }

        /// <summary>
        /// "All cultures" first, then the cultures of the public calendars.
        /// </summary>
        public ObservableCollection<CultureSelectorItemViewModel> Cultures { get; private set; }

        /// <summary>
        /// Only the calendars of this culture are shown (IsFilterSatisfied).
        /// </summary>
        public CultureSelectorItemViewModel SelectedCulture
        {
            get { return this.selectedCulture; }
            set
            {
                // The filter is re-applied to every calendar after the set, whether or not the
                // value changed. A null selection filters by AllCultureCode.
                this.SetProperty(ref this.selectedCulture, value, "SelectedCulture");
                foreach (var publicCalendar in this.PublicCalendars)
                    publicCalendar.ApplyFilter(value == null ? CultureSelectorItemViewModel.AllCultureCode : value.Code);
            }
        }

        public ObservableCollection<PublicScheduleConfigPublicCalendarViewModel> PublicCalendars { get; private set; }

        protected override string FailedToSaveMessage
        {
            get { return Resources.S_FailedToSavePublicScheduleConfig; }
        }

        protected override void LoadCoreAsync(bool forceRefresh)
        {
            // The two reads are chained. If the config read fails, the load ends with its error
            // and the calendar list is never requested. Both reads pass forceRefresh through.
            App.Engine.GetPublicScheduleConfigAsync(e =>
            {
                if (!e.IsSuccess)
                {
                    this.EndLoad(e.Error, null);
                    return;
                }
                App.Engine.GetPublicCalendarAsync(new PublicCalendarFilter(true), null, null,
                    e2 => this.EndLoad(e2.Error, () => this.Apply(e.Result, e2.Result)), forceRefresh);
            }, forceRefresh);
        }

        /// <summary>
        /// Shows the cultures and calendars; the culture of the user's language is chosen when it
        /// has calendars, else all cultures.
        /// </summary>
        private void Apply(PublicScheduleConfig config, IList<PublicCalendar> publicCalendars)
        {
            this.IsInUse = config.IsInUse;

            this.PublicCalendars.Clear();
            foreach (var publicCalendar in publicCalendars)
            {
                // FirstOrDefault pairs each calendar with the first saved setting that has its
                // key, or with null when there is none.
                var viewModel = new PublicScheduleConfigPublicCalendarViewModel(this.Dispatcher, publicCalendar,
                    config.PublicCalendarUserSettings.FirstOrDefault(p => p.PublicCalendarKey == publicCalendar.Key));
                // Only a change to a calendar's choice marks the page dirty. Colors are written at
                // once by EditPublicCalendarColor, so a color change leaves nothing for Save.
                viewModel.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == "IsInUse")
                        this.MarkDirty();
                };
                this.PublicCalendars.Add(viewModel);
            }
            // Example: saved settings for keys 1, 2 and 5 with calendars 1 and 2 loaded leave the
            // setting for 5 here.
            this.otherPublicCalendarUserSettings = config.PublicCalendarUserSettings
                .Where(p => publicCalendars.All(q => q.Key != p.PublicCalendarKey)).ToList();

            this.Cultures.Clear();
            // The item built without a culture is the "All cultures" entry. It is added first, so
            // Cultures[0] always exists after this line.
            this.Cultures.Add(new CultureSelectorItemViewModel(this.Dispatcher));
            // Each culture code appears once, in sorted order. CultureInfo's constructor throws
            // for a name the platform does not recognise.
            foreach (var cultureCode in publicCalendars.Select(p => p.CultureCode).Distinct().OrderBy(p => p))
            {
                this.Cultures.Add(new CultureSelectorItemViewModel(this.Dispatcher, new Culture(true)
                {
                    Code = cultureCode,
                    Name = new CultureInfo(cultureCode).DisplayName,
                    IsAvailable = true,
                }));
            }
            // The match is on the full UI culture name. With a UI culture of "en-US", calendars
            // coded "en" do not match, and the selection falls back to Cultures[0].
            this.SelectedCulture = this.Cultures.FirstOrDefault(p => p.Code == Thread.CurrentThread.CurrentUICulture.Name) ?? this.Cultures[0];
        }

        /// <summary>
        /// A calendar keeps "no choice" (IsInUse null, so it follows its recommendation) until the
        /// user turns it against that; a setting with neither choice nor color is left out.
        /// </summary>
        public static PublicCalendarUserSetting ToPublicCalendarUserSetting(PublicCalendarViewModel publicCalendar)
        {
            // A calendar counts as chosen if its saved setting already holds a choice, or if the
            // page value differs from GetActualIsInUse. Example: recommended on, no saved setting,
            // still on, no color: not chosen and no color, so null is returned. Turned off, it
            // saves IsInUse false. Once a choice is saved, it stays saved even when it matches the
            // recommendation again.
            var isChosen = (publicCalendar.PublicCalendarUserSetting != null && publicCalendar.PublicCalendarUserSetting.IsInUse != null)
                || publicCalendar.IsInUse != PublicCalendarViewModel.GetActualIsInUse(publicCalendar.PublicCalendar);
            if (!isChosen && publicCalendar.Color == null)
                return null;
            return new PublicCalendarUserSetting(true)
            {
                PublicCalendarKey = publicCalendar.Key,
                IsInUse = isChosen ? publicCalendar.IsInUse : (bool?)null,
                Color = publicCalendar.Color,
            };
        }

        protected override void SaveCoreAsync(Action<AsyncEndedEventArgs> done)
        {
            // Nulls from ToPublicCalendarUserSetting are dropped, then the settings of calendars
            // not loaded are appended.
            var config = new PublicScheduleConfig(true)
            {
                IsInUse = this.IsInUse,
                PublicCalendarUserSettings = this.PublicCalendars.Select(ToPublicCalendarUserSetting).Where(p => p != null)
                    .Concat(this.otherPublicCalendarUserSettings).ToList(),
            };
            App.Engine.SetPublicScheduleConfigAsync(config, done);
        }

        #region Public calendar colors

        public static bool CanEditPublicCalendarColor(Dispatcher dispatcher, IList<PublicScheduleConfigPublicCalendarViewModel> targets, Color color)
        {
            // The result is false for no targets, no identity or no connection. Otherwise it is
            // true if at least one target's ActualColor differs from the new color.
            if (targets == null || targets.Count == 0)
                return false;
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected)
                return false;
            return targets.Any(p => p.ActualColor != color);
        }

        /// <summary>
        /// Writes the color into the user's PublicScheduleConfig on the server as it is there (the
        /// page's unsaved choices stay unsaved), then shows it on the targets.
        /// </summary>
        public static void EditPublicCalendarColor(Dispatcher dispatcher, IList<PublicScheduleConfigPublicCalendarViewModel> targets, Color color)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            if (!CanEditPublicCalendarColor(dispatcher, targets, color))
                return;

            // The config is read again with forceRefresh set, and the color is written into that
            // copy rather than into this page's state.
            App.Engine.GetPublicScheduleConfigAsync(e =>
            {
                if (!e.IsSuccess)
                {
                    // The error is shown through the given dispatcher at Loaded priority, and
                    // nothing is written.
                    dispatcher.BeginInvoke(() => UIHelper.ShowError(e.Error.Message), DispatcherPriority.Loaded);
                    return;
                }

                var config = new PublicScheduleConfig(e.Result);
                // The list is copied so that settings for targets not yet present can be added.
                var settings = config.PublicCalendarUserSettings.ToList();
                foreach (var target in targets)
                {
                    // Only Color is changed on an existing setting, so its saved choice is kept. A
                    // new setting carries just the key and the color.
                    var setting = settings.FirstOrDefault(p => p.PublicCalendarKey == target.Key);
                    if (setting == null)
                    {
                        setting = new PublicCalendarUserSetting(true) { PublicCalendarKey = target.Key };
                        settings.Add(setting);
                    }
                    setting.Color = color;
                }
                config.PublicCalendarUserSettings = settings;

                App.Engine.SetPublicScheduleConfigAsync(config, e2 => dispatcher.BeginInvoke(() =>
                {
                    if (!e2.IsSuccess)
                    {
                        UIHelper.ShowError(e2.Error.Message);
                        return;
                    }
                    // Targets show the new color only after the server accepted the write. If the
                    // write fails, they keep their old color.
                    foreach (var target in targets)
                        target.Color = color;
                }, DispatcherPriority.Loaded));
            }, true);
        }

        #endregion
    }
}
