using System;
using System.Diagnostics.CodeAnalysis;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// Represents the target type of notice #EN
    /// 공지 대상 종류 객체입니다. #KO
    /// </summary>
    public enum NoticeTarget
    {
        /// <summary>
        /// The only member, so its value is 0 and default(NoticeTarget) is WindowClient; adding a
        /// member needs a matching case in ConvertToString and ToLocalizedString.
        /// </summary>
        WindowClient,
    }

    /// <summary>
    /// Provides the utility methods of NoticeTarget #EN
    /// 공지 대상 종류 객체를 변환하는 유틸리티 메서드를 제공하는 클래스입니다. #KO
    /// </summary>
    public static class NoticeTargetHelper
    {
        /// <summary>
        /// Short code stored or sent in place of the enum name; changing it breaks reading codes
        /// already written.
        /// </summary>
        private const string WindowClientString = "WINC";

        /// <summary>
        /// Creates a new instance of NoticeTarget class from its string representation. #EN
        /// 문자열 값으로부터 새로운 NoticeTarget 인스턴스를 생성합니다. #KO
        /// </summary>
        /// <param name="value">The string representation of NoticeTarget #EN
        /// 문자열 형식의 NoticeTarget #KO
        /// </param>
        /// <returns>A new instance of NoticeTarget #EN
        /// 새로운 NoticeTarget 인스턴스 #KO
        /// </returns>
        public static NoticeTarget? ConvertFrom(string value)
        {
            // Null means no target was given and maps to null, so it round-trips with the nullable
            // ConvertToString.
            if (value == null)
            {
                return null;
            }

            // Ignore-case comparison, so "winc" and "Winc" also map to WindowClient.
            if (string.Compare(value, WindowClientString, true) == 0)
            {
                return NoticeTarget.WindowClient;
            }

            // Any other string, including an empty one, throws rather than returning null.
            throw new ArgumentException("Unknown NoticeTarget String: " + value);
        }

        /// <summary>
        /// Creates the string representation of the NoticeTarget. #EN
        /// NoticeTarget를 문자열 형식으로 변환합니다. #KO
        /// </summary>
        /// <returns>The string representation of the NoticeTarget #EN
        /// NoticeTarget의 문자열 형식 #KO
        /// </returns>
        public static string ConvertToString(this NoticeTarget value)
        {
            switch (value)
            {
                case NoticeTarget.WindowClient:
                    return WindowClientString;
            }

            // Reached only for values cast from an integer with no named member.
            throw new ArgumentException("Unknown NoticeTarget: " + value);
        }

        /// <summary>
        /// Creates the string representation of the NoticeTarget. #EN
        /// NoticeTarget를 문자열 형식으로 변환합니다. #KO
        /// </summary>
        /// <returns>The string representation of the NoticeTarget, or null if value is null. #EN
        /// NoticeTarget의 문자열 형식, value가 없을 때 null #KO
        /// </returns>
        public static string ConvertToString(this NoticeTarget? value)
        {
            // Null passes through as null instead of throwing.
            if (!value.HasValue)
            {
                return null;
            }

            return ConvertToString(value.Value);
        }
    }
}
