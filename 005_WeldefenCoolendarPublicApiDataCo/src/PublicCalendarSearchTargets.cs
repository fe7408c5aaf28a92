using System;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
    #region PublicCalendarSearchTargets
    /// <summary>
    /// 공유달력의 검색 대상입니다.
    /// </summary>
    [Flags]
    public enum PublicCalendarSearchTargets : uint
    {
        /// <summary>
        /// 없음
        /// </summary>
        None = 0,
        /// <summary>
        /// 이름
        /// </summary>
        Name = 1,
        /// <summary>
        /// 설명
        /// </summary>
        Description = 2,
        /// <summary>
        /// 전체
        /// </summary>
        All = 0xFFFFFFFF
    }
    #endregion
}
