using System;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
    #region CultureSearchTargets
    /// <summary>
    /// 문화설정의 검색 대상입니다.
    /// </summary>
    [Flags]
    public enum CultureSearchTargets : uint
    {
        /// <summary>
        /// 코드
        /// </summary>
        Code = 1,
        /// <summary>
        /// 이름
        /// </summary>
        Name = 2,
        /// <summary>
        /// 설명
        /// </summary>
        Description = 4,
        /// <summary>
        /// 전체
        /// </summary>
        All = 0xFFFFFFFF
    }
    #endregion

    #region CultureSortTarget
    /// <summary>
    /// 문화설정의 정렬 대상입니다.
    /// </summary>
    public enum CultureSortTarget
    {
        /// <summary>
        /// 생성 일시
        /// </summary>
        CreateDate = 0,
        /// <summary>
        /// 코드
        /// </summary>
        Code = 1,
        /// <summary>
        /// 이름
        /// </summary>
        Name = 2
    }
    #endregion
}
