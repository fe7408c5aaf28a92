using System;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
    /// <summary>
    /// [네임스페이스]
    /// Weldefen.CoolendarPublicApi.DataContracts
    ///
    /// [목적]
    /// Public API 대상 일정 목록을 얻어올 때, 정렬을 지정하는 방식을 정의한 Enum
    ///
    /// [상세설명]
    /// Public API 대상 일정 목록을 얻어올 때, 결과로 받는 Schedule 배열을 어느 필드를 기준으로 정렬할 것인지를
    /// 지시해 줄 수 있도록, 가능한 정렬 대상을 정의한다.
    /// </summary>
    public enum PublicScheduleSortTarget
    {
        Key = 0,
        /// <summary>
        /// Values after Key auto-increment from 1; add new targets only at the end so serialized
        /// numbers stay unchanged.
        /// </summary>
        StartDate,
        EndDate,
        IsAllDay,
        IsAnniversary,
        IsHoliday
    }
}
