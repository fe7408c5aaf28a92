using System;
using Weldefen.Coolendar2Api.DataContracts.Properties;

namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// The texts a user reads for the enumerations of the contracts.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of a topic type, from the resource TopicType_{name}.
        /// </summary>
        public static string ToLocalizedString(this TopicType value)
        {
            return GetString("TopicType_", value);
        }

        /// <summary>
        /// The text of a file link target type, from the resource FileLinkTargetType_{name}.
        /// </summary>
        public static string ToLocalizedString(this FileLinkTargetType value)
        {
            return GetString("FileLinkTargetType_", value);
        }

        private static string GetString(string prefix, Enum value)
        {
            var text = Enum.IsDefined(value.GetType(), value)
                ? Resources.ResourceManager.GetString(prefix + value, Resources.Culture)
                : null;

            if (text == null)
                throw new ArgumentException(String.Format(Resources.S_TheValueOfTheTypeIsUnknown, value.GetType().Name, value));

            return text;
        }
    }
}
