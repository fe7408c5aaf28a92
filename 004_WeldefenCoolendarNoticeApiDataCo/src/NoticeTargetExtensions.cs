using Weldefen.CoolendarNoticeApi.DataContracts.Properties;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// Provides the extension methods for the NoticeTarget. #EN
    /// NoticeTarget의 확장 메서드를 제공합니다. #KO
    /// </summary>
    public static class NoticeTargetExtensions
    {
        /// <summary>
        /// Returns the string representation of the notice target. #EN
        /// 공지 대상의 문자열 형식을 반환합니다. #KO
        /// </summary>
        /// <returns>
        /// String that describes the notice target. #EN
        /// 공지 대상을 표시하는 문자열입니다. #KO
        /// </returns>
        public static string ToLocalizedString(this NoticeTarget noticeTarget)
        {
            switch (noticeTarget)
            {
                case NoticeTarget.WindowClient:
                    // Display text comes from the resources and follows the current UI culture,
                    // English or Korean.
                    return Resources.NoticeTarget_WindowClient;

                default:
                    // Unnamed values fall back to the enum name or number rather than throwing.
                    return noticeTarget.ToString();
            }
        }
    }
}
