using System;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
    /// <summary>
    /// [네임스페이스]
    /// Weldefen.CoolendarPublicApi.DataContracts
    ///
    /// [목적]
    /// Public API 대상 캘린더 목록을 얻어올 때, 정렬을 지정하는 방식을 정의한 Enum
    ///
    /// [상세설명]
    /// Public API 대상 캘린더 목록을 얻어올 때, 결과로 받는 PublicCalendar 배열을 어느 필드를 기준으로 정렬할 것인지를
    /// 지시해 줄 수 있도록, 가능한 정렬 대상을 정의한다.
    /// </summary>
    public enum PublicCalendarSortTarget
    {
        /// <summary>
        /// Key is explicitly 0, so a default or omitted value sorts by Key; keep existing numbers
        /// stable for clients.
        /// </summary>
        Key = 0,
        Name = 1
    }
}
