using System;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
    /// <summary>
    /// [네임스페이스]
    /// Weldefen.CoolendarPublicApi.DataContracts
    ///
    /// [목적]
    /// Public API 대상 일정 목록을 검색할 때, 검색 대상을 지정하는 방식을 정의한 Enum
    ///
    /// [상세설명]
    /// Public API 대상 일정 목록을 검색할 때, 검색어를 가지고 어느 필드를 대상으로 검색을 할 것인지를 지시해 줄 수 있도록
    /// 가능한 검색 대상을 정의한다.
    /// </summary>
    [Flags]
    public enum PublicScheduleSearchTargets : uint
    {
        /// <summary>
        /// 대상을 Name 으로 검색
        /// </summary>
        Name = 0x00000001,

        /// <summary>
        /// 대상을 Description Memo 로 검색
        /// </summary>
        Description = 0x00000002,

        /// <summary>
        /// 대상을 모든 필드로 검색
        /// </summary>
        All = 0xFFFFFFFF
    }
}
