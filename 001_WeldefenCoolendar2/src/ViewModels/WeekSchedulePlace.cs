/*
 * Splits a period into the bars it covers on a grid of seven columns per row, where day N after
 * the view start sits in row N / 7 and column N % 7. CalculatePlaces clips the period to the view,
 * then walks it one day at a time. It emits a place whenever a row or the period ends, so a period
 * that crosses rows gives one place per row. Each place is marked open on any side where the bar
 * continues.
 */
using Weldefen.CoolendarCommonApi;
using Collections = Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;
using System;
using System.Collections.Generic;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 주간 일정에서 일정 항목이 차지하는 위치를 나타냅니다.
    /// </summary>
    public class WeekSchedulePlace
    {
        public WeekSchedulePlace(int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected)
        {
            Column = column;
            ColumnSpan = columnSpan;
            Row = row;
            IsLeftConnected = isLeftConnected;
            IsRightConnected = isRightConnected;
        }

        public int Column { get; private set; }
        public int ColumnSpan { get; private set; }
        public int Row { get; private set; }
        public bool IsLeftConnected { get; private set; }
        public bool IsRightConnected { get; private set; }

        /// <summary>
        /// Null period or null bounds throw. Empty ranges, or a period that misses the view, give a
        /// shared empty result.
        /// </summary>
        public static IList<WeekSchedulePlace> CalculatePlaces(DateTime viewStartDate, DateTime viewEndDate, Period period)
        {
            if (period == null) { throw new ArgumentNullException("period"); }
            if (period.StartDate == null) { throw new ArgumentNullException("period.StartDate"); }
            if (period.EndDate == null) { throw new ArgumentNullException("period.EndDate"); }

            // check parameter
            if (viewStartDate >= viewEndDate) { return Collections.EmptyArray<WeekSchedulePlace>.Value; }
            if (period.StartDate >= period.EndDate) { return Collections.EmptyArray<WeekSchedulePlace>.Value; }

            DateTime periodStartDate = period.StartDate.Value.Date;            
            // The end is exclusive and rounded up to midnight: 10:00 on the 10th becomes the 11th,
            // while midnight on the 11th stays as it is.
            DateTime periodEndDate = (period.EndDate.Value != period.EndDate.Value.Date) ? period.EndDate.Value.Date.AddDays(1) : period.EndDate.Value;

            // 일정 시작일이 뷰 종료일 이후이거나, 일정 종료일이 뷰 시작일 이전일 경우 화면에 렌더링하지 않습니다.
            if (periodStartDate >= viewEndDate || periodEndDate <= viewStartDate)
                return Collections.EmptyArray<WeekSchedulePlace>.Value;

            // 일정 시작일이 뷰 시작일보다 빠를 경우, 뷰 보정
            DateTime startDate = (period.StartDate.Value < viewStartDate) ? viewStartDate : periodStartDate;
            DateTime endDate = (period.EndDate.Value > viewEndDate) ? viewEndDate : periodEndDate;

            // 일정 시작일 ~ 종료일 사이의 일일 달력 화면에서의 위치 계산
            int dayDifference = (int)(startDate - viewStartDate).TotalDays;
            int weekCount = dayDifference / 7;
            int lastWeekdayCount = dayDifference % 7;

            List<WeekSchedulePlace> weekSchedulePlaces = new List<WeekSchedulePlace>();
            for (DateTime date = startDate; date < endDate; date = date.AddDays(1))
            {
                int periodDayDifference = (int)(date - viewStartDate).TotalDays;
                bool isLastDay = date == endDate.AddDays(-1);
                // Remainder 6 is the last column of a row, which closes the current bar.
                bool isLastColumnOfRow = periodDayDifference % 7 == 6;

                if (isLastColumnOfRow || isLastDay)
                {
                    // Only the first row starts at the clipped start's column; later rows start at
                    // column 0.
                    int column = (weekCount == periodDayDifference / 7) ? lastWeekdayCount : 0;
                    int columnSpan = (periodDayDifference % 7) - column + 1;

                    bool isLeftConnected = periodStartDate < startDate || !(weekCount == periodDayDifference / 7);
                    // Right is open when the view cut off the end, or when the row ends before the
                    // period's last day.
                    bool isRightConnected = !(periodEndDate <= endDate) || (isLastColumnOfRow && !isLastDay);

                    // Example: in a two-week view from Sunday the 1st, a period from the 5th 09:00
                    // to the 10th 15:00 covers days 4 to 9. It yields (column 4, span 3, row 0,
                    // right open) and (column 0, span 3, row 1, left open).
                    weekSchedulePlaces.Add(new WeekSchedulePlace(column, columnSpan, periodDayDifference / 7, isLeftConnected, isRightConnected));
                }
            }

            return weekSchedulePlaces;
        }
    }
}
