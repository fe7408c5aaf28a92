// Part of the stand-in server (stubs/StandInServer): the search and range helpers its queries
// share.
using System;
using System.Collections.Generic;
using System.Linq;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    static class Query
    {
        public static string[] Words(string searchWords)
        {
            return searchWords == null ? new string[0] : searchWords.Split(' ');
        }

        public static bool Contains(string text, string word)
        {
            return text != null && text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// The items the range names; all of them without a range.
        /// </summary>
        public static IEnumerable<T> Page<T>(IEnumerable<T> items, Range range)
        {
            return range == null ? items : items.Skip(range.Index).Take(range.Count);
        }
    }
}
