using System;
using System.Linq;
using System.Windows.Media;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// The palette items can take, and the default colors of schedules, tasks, topics and public
    /// calendars. Every color shown is snapped to the palette by ToPredefinedColor.
    /// </summary>
    public static class PredefinedColors
    {
        public static readonly Color[] AllColors =
        {
            Color.FromRgb(0x3B, 0x7D, 0xD8), // blue
            Color.FromRgb(0x2E, 0xA8, 0xD8), // sky
            Color.FromRgb(0x27, 0xA5, 0x8A), // teal
            Color.FromRgb(0x4C, 0xAF, 0x50), // green
            Color.FromRgb(0x9B, 0xBB, 0x2E), // olive
            Color.FromRgb(0xF2, 0xB7, 0x05), // yellow
            Color.FromRgb(0xF0, 0x8A, 0x24), // orange
            Color.FromRgb(0xE0, 0x4B, 0x3A), // red
            Color.FromRgb(0xD8, 0x4A, 0x8E), // pink
            Color.FromRgb(0x8E, 0x5C, 0xC4), // purple
            Color.FromRgb(0x8D, 0x6E, 0x63), // brown
            Color.FromRgb(0x78, 0x84, 0x90), // gray
        };

        /// <summary>
        /// Frozen, so windows on other threads can use them; AllBrushes[i] paints AllColors[i].
        /// </summary>
        public static readonly SolidColorBrush[] AllBrushes = AllColors.Select(CreateFrozenBrush).ToArray();

        public static readonly Color DefaultColor = AllColors[0];

        public static readonly SolidColorBrush DefaultColorBrush = AllBrushes[0];

        public static readonly Color DefaultScheduleColor = AllColors[0];

        public static readonly Color DefaultTaskColor = AllColors[6];

        public static readonly Color DefaultPublicCalendarColor = AllColors[7];

        public static readonly Color DefaultPublicScheduleColor = AllColors[7];

        private static readonly Color DefaultTopicColor = AllColors[3];

        private static SolidColorBrush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The palette color nearest to <paramref name="color"/> (by distance in RGB); alpha is
        /// ignored.
        /// </summary>
        public static Color ToPredefinedColor(this Color color)
        {
            return AllColors.OrderBy(p =>
                (p.R - color.R) * (p.R - color.R) + (p.G - color.G) * (p.G - color.G) + (p.B - color.B) * (p.B - color.B)).First();
        }

        /// <summary>
        /// The user's task color when set, else the default.
        /// </summary>
        public static Color GetActualDefaultTaskColor(DefaultColorConfig defaultColorConfig)
        {
            if (defaultColorConfig != null && defaultColorConfig.TaskColor != null)
                return ToPredefinedColor(defaultColorConfig.TaskColor.Value);
            return DefaultTaskColor;
        }

        public static Color GetDefaultTopicColor(TopicType topicType)
        {
            switch (topicType)
            {
                case TopicType.Birthday: return AllColors[8];
                case TopicType.BusinessTrip: return AllColors[1];
                case TopicType.Leave: return AllColors[4];
                case TopicType.JoinDate:
                case TopicType.LongService: return AllColors[9];
                case TopicType.Resource: return AllColors[10];
                case TopicType.Custom: return AllColors[2];
                default: return DefaultTopicColor;
            }
        }

        /// <summary>
        /// The user's color for the topic's kind when set (ColorConfigView's rows), else its default.
        /// </summary>
        public static Color GetTopicColor(TopicType topicType, DefaultColorConfig defaultColorConfig)
        {
            Color? color = null;
            if (defaultColorConfig != null)
            {
                switch (topicType)
                {
                    case TopicType.Birthday: color = defaultColorConfig.BirthdayColor; break;
                    case TopicType.BusinessTrip: color = defaultColorConfig.BusinessTripColor; break;
                    case TopicType.Leave: color = defaultColorConfig.LeaveColor; break;
                    case TopicType.JoinDate:
                    case TopicType.LongService: color = defaultColorConfig.LongServiceColor; break;
                    case TopicType.Resource: color = defaultColorConfig.ResourceColor; break;
                    case TopicType.Custom: color = defaultColorConfig.CustomTopicColor; break;
                    default: color = defaultColorConfig.TopicColor; break;
                }
            }
            return color != null ? ToPredefinedColor(color.Value) : GetDefaultTopicColor(topicType);
        }
    }
}
