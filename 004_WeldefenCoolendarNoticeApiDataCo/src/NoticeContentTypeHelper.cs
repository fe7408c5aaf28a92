/*
 * Converts NoticeContentType values to and from the single-character codes 'H', 'T' and 'U', with
 * nullable overloads that carry null straight through.
 */
using System;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    public static class NoticeContentTypeHelper
    {
        /// <summary>
        /// Matching is case-sensitive, so 'h' throws just like any unmapped character.
        /// </summary>
        public static NoticeContentType ConvertFrom(Char value)
        {
            switch (value) {
                case 'H':
                    return NoticeContentType.Html;

                case 'T':
                    return NoticeContentType.Text;

                case 'U':
                    return NoticeContentType.Url;

                default:
                    throw new ArgumentException("Unknown NoticeContentType Character: " + value);
            }
        }

        public static NoticeContentType? ConvertFrom(Char? value)
        {
            if (value == null) {
                return null;
            }
            return ConvertFrom(value.Value);
        }

        /// <summary>
        /// Null returns null, but "" or "HT" throws because only a one-character string can hold a
        /// code.
        /// </summary>
        public static NoticeContentType? ConvertFrom(String value)
        {
            if (value == null) {
                return null;
            }
            if (value.Length != 1) {
                throw new ArgumentException("Unknown NoticeContentType Character: " + value);
            }
            return ConvertFrom(value[0]);
        }

        /// <summary>
        /// Exact inverse of ConvertFrom(Char); an enum value outside the three mapped members
        /// throws.
        /// </summary>
        public static Char ConvertToChar(this NoticeContentType value)
        {
            switch (value) {
                case NoticeContentType.Html:
                    return 'H';

                case NoticeContentType.Text:
                    return 'T';

                case NoticeContentType.Url:
                    return 'U';

                default:
                    throw new ArgumentException("Unknown NoticeContentType: " + value);
            }
        }

        public static Char? ConvertToChar(this NoticeContentType? value)
        {
            if (value == null) {
                return null;
            }

            return ConvertToChar(value.Value);
        }

        /// <summary>
        /// Produces the one-character string that ConvertFrom(String) accepts, so the two
        /// round-trip.
        /// </summary>
        public static String ConvertToString(this NoticeContentType value)
        {
            return ConvertToChar(value).ToString();
        }
        
        public static String ConvertToString(this NoticeContentType? value)
        {
            if (value == null) {
                return null;
            }

            return ConvertToString(value.Value);
        }
    }
}
