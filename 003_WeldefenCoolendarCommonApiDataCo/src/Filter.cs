using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Weldefen.CoolendarCommonApi.DataContracts.Data;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// Base of the search filters, with the shared handling of search words.
    /// </summary>
    [DataContract]
    public abstract class Filter : DataContractBase
    {
        static readonly Regex Whitespaces = new Regex(@"\s+");

        static DataConstraint SearchWordsConstraint { get; set; }

        static Filter()
        {
            SearchWordsConstraint = new DataConstraint()
            {
                MaximumLength = 100
            };
        }

        protected Filter()
        {
        }

        protected Filter(bool createDefault) : base(createDefault)
        {
        }

        /// <summary>
        /// Trims the words and joins them with single spaces; blank input becomes null (no search).
        /// </summary>
        public static string NormalizeSearchWords(string searchWords)
        {
            if (string.IsNullOrWhiteSpace(searchWords))
            {
                return null;
            }

            return Whitespaces.Replace(searchWords.Trim(), " ");
        }

        public static void ValidateSearchWords(string searchWords)
        {
            SearchWordsConstraint.Validate(Resources.N_SearchWords, searchWords);
        }
    }
}
