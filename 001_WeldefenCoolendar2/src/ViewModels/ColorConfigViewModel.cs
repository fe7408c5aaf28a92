/*
 * Edits the user's default colors through nine ColorConfigItemViewModel rows. Each row has a
 * label, a built-in default from PredefinedColors, and a getter and setter for one
 * DefaultColorConfig property. LoadCoreAsync fetches the config and each row reads its own
 * property in Apply. SaveCoreAsync builds a fresh DefaultColorConfig, has each row write its
 * property, and sends it. A row's Color stays null while the default is used, and any Color change
 * marks the page dirty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The color page: the user's DefaultColorConfig on the server, one row per kind of item (the
    /// rows of PredefinedColors); a row without a color uses the built-in default.
    /// </summary>
    public class ColorConfigViewModel : ConfigViewModel
    {
        public ColorConfigViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            // Array order is the order of the rows; each getter and setter pair ties a row to one
            // DefaultColorConfig property.
            this.Items = new[]
            {
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_Schedule, PredefinedColors.DefaultScheduleColor, p => p.ScheduleColor, (p, v) => p.ScheduleColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_Task, PredefinedColors.DefaultTaskColor, p => p.TaskColor, (p, v) => p.TaskColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_Topic, PredefinedColors.GetDefaultTopicColor(TopicType.NonSpecified), p => p.TopicColor, (p, v) => p.TopicColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_Birthday, PredefinedColors.GetDefaultTopicColor(TopicType.Birthday), p => p.BirthdayColor, (p, v) => p.BirthdayColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_BusinessTrip, PredefinedColors.GetDefaultTopicColor(TopicType.BusinessTrip), p => p.BusinessTripColor, (p, v) => p.BusinessTripColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_Leave, PredefinedColors.GetDefaultTopicColor(TopicType.Leave), p => p.LeaveColor, (p, v) => p.LeaveColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_LongService, PredefinedColors.GetDefaultTopicColor(TopicType.LongService), p => p.LongServiceColor, (p, v) => p.LongServiceColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_Resource, PredefinedColors.GetDefaultTopicColor(TopicType.Resource), p => p.ResourceColor, (p, v) => p.ResourceColor = v),
                new ColorConfigItemViewModel(Resources.ColorConfigView_Label_CustomTopic, PredefinedColors.GetDefaultTopicColor(TopicType.Custom), p => p.CustomTopicColor, (p, v) => p.CustomTopicColor = v),
            };
            foreach (var item in this.Items)
            {
                // Only Color changes mark the page dirty, and that includes the assignments Apply
                // makes while loading.
                item.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == "Color")
                        this.MarkDirty();
                };
            }
        }

        public IList<ColorConfigItemViewModel> Items { get; private set; }

        protected override string FailedToSaveMessage
        {
            get { return Resources.S_FailedToSaveColorConfig; }
        }

        protected override void LoadCoreAsync(bool forceRefresh)
        {
            // The rows read the result inside the action handed to EndLoad, together with the
            // load's error.
            App.Engine.GetDefaultColorConfigAsync(e => this.EndLoad(e.Error, () =>
            {
                foreach (var item in this.Items)
                    item.Apply(e.Result);
            }), forceRefresh);
        }

        protected override void SaveCoreAsync(Action<AsyncEndedEventArgs> done)
        {
            // Starts from a new DefaultColorConfig(true), so any property without a row keeps what
            // that constructor gives it.
            var config = new DefaultColorConfig(true);
            foreach (var item in this.Items)
                item.WriteTo(config);
            App.Engine.SetDefaultColorConfigAsync(config, done);
        }

        /// <summary>
        /// One row of the color page.
        /// </summary>
        public class ColorConfigItemViewModel : ViewModel
        {
            /// <summary>
            /// Reads this row's property from a config; WriteTo uses setColor, its counterpart.
            /// </summary>
            private readonly Func<DefaultColorConfig, Color?> getColor;
            private readonly Action<DefaultColorConfig, Color?> setColor;
            private Color? color;
            private DelegateCommand<Color> editColorCommand;

            public ColorConfigItemViewModel(string name, Color defaultColor, Func<DefaultColorConfig, Color?> getColor, Action<DefaultColorConfig, Color?> setColor)
            {
                this.Name = name;
                this.DefaultColor = defaultColor;
                this.getColor = getColor;
                this.setColor = setColor;
            }

            public string Name { get; private set; }

            public Color DefaultColor { get; private set; }

            /// <summary>
            /// Null: the default color.
            /// </summary>
            public Color? Color
            {
                get { return this.color; }
                // ActualColor and IsDefaultColor are notified too, because both are derived from
                // Color.
                set { this.SetProperty(ref this.color, value, "Color", "ActualColor", "IsDefaultColor"); }
            }

            public Color ActualColor
            {
                // Example: with Color null and a default of red, red is shown; with Color blue,
                // blue is shown.
                get { return this.Color ?? this.DefaultColor; }
            }

            /// <summary>
            /// Unchecking it keeps the color shown, now as the user's own.
            /// </summary>
            public bool IsDefaultColor
            {
                get { return this.Color == null; }
                // Setting true clears the color. Setting false stores the color now shown, so a
                // row that had no color takes DefaultColor as the user's own.
                set { this.Color = value ? (Color?)null : this.ActualColor; }
            }

            public ICommand EditColorCommand
            {
                get
                {
                    if (this.editColorCommand == null)
                        this.editColorCommand = new DelegateCommand<Color>(p => this.Color = p, p => p != this.ActualColor || this.IsDefaultColor);
                    return this.editColorCommand;
                }
            }

            /// <summary>
            /// Colors off the palette are shown as the nearest palette color.
            /// </summary>
            public void Apply(DefaultColorConfig config)
            {
                var value = this.getColor(config);
                // Null stays null, so the row keeps using its default.
                this.Color = value == null ? (Color?)null : value.Value.ToPredefinedColor();
            }

            public void WriteTo(DefaultColorConfig config)
            {
                // Writes null while the default is in use.
                this.setColor(config, this.Color);
            }
        }
    }
}
