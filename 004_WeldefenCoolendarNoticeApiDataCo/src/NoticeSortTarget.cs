namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// Represents the target type of sort for notice #EN
    /// 공지 정렬 대상 종류 객체입니다. #KO
    /// </summary>
    public enum NoticeSortTarget
    {
        /// <summary>
        /// Key of notice. #EN
        /// 공지 번호입니다. #KO
        /// </summary>
        Key = 0
    }
}
