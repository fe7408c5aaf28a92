using System;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// Represents the target type of search for notice #EN
    /// 공지 검색 대상 종류 객체입니다. #KO
    /// </summary>
    [Flags]
    public enum NoticeSearchTargets : uint
    {
        /// <summary>
        /// Title of notice. #EN
        /// 공지 제목입니다. #KO
        /// </summary>
        Title = 0x00000001,

        /// <summary>
        /// Content of notice. #EN
        /// 공지 내용입니다. #KO
        /// </summary>
        Content = 0x00000002,

        /// <summary>
        /// All #EN
        /// 전체 #KO
        /// </summary>
        All = 0xffffffff
    }
}
