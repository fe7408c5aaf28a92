namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    ///     Repeating type.
    /// </summary>
    public enum RepeatIntervalType
    {
        /// <summary>
        /// Each value has an explicit number, so reordering the members does not change the
        /// integers stored or compared.
        /// </summary>
        Day = 0,
        Week = 1,
        Month = 2,
        Year = 3
    }

    /// <summary>
    ///     Repeat interval subtype.
    /// </summary>
    public enum RepeatIntervalSubtype
    {
        /// <summary>
        ///     The date is twelfth day of every 6th month.
        /// </summary>
        ExactDayInMonth = 0,

        /// <summary>
        ///     The date is second Tuesday of each third month.
        /// </summary>
        NthDayOfWeekInMonth = 1,

        /// <summary>
        ///     The date is third from the last Sunday in each third month.
        /// </summary>
        ReverseNthDayOfWeekInMonth = 2,

        /// <summary>
        ///     Last day of each 6th month.
        /// </summary>
        LastDayInMonth = 3,

        /// <summary>
        ///     The date is 22nd day of February every year.
        /// </summary>
        ExactDayInYear = 4,

        /// <summary>
        ///     The date is the second Wednesday of November every year.
        /// </summary>
        NthDayOfWeekInMonthInYear = 5,

        /// <summary>
        ///     The date is the third from the last Monday in April of each year.
        /// </summary>
        ReverseNthDayOfWeekInMonthInYear = 6,

        /// <summary>
        ///     Last day of the second month of each year.
        /// </summary>
        LastDayInMonthInYear = 7,

        /// <summary>
        ///     The date is the 20th Friday of every year.
        /// </summary>
        NthDayOfWeekInYear = 8,

        /// <summary>
        ///     The date is the second from the last Monday of every year.
        /// </summary>
        ReverseNthDayOfWeekInYear = 9,

        /// <summary>
        ///     Last day of the year.
        /// </summary>
        LastDayInYear = 10
    }
}
