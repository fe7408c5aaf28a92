namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// Represents the content type of notice #EN
    /// 공지 내용 종류 객체입니다. #KO
    /// </summary>
    public enum NoticeContentType
    {
        /// <summary> HTML 형식 </summary>  
        Html = 0,
        /// <summary> TEXT 형식 </summary>  
        Text = 1,
        /// <summary> URL 형식 </summary>  
        Url = 2
    }
}
