/*
 * Holds search criteria for public calendars: an optional list of culture codes, an optional
 * recommended flag, which targets to search and the search words, on top of the shared Filter
 * state. Normalize cleans each culture code through Culture, drops blanks and duplicates, stores
 * the result as a new array and passes the words through the inherited NormalizeSearchWords.
 * Import copies the culture list into a fresh array so the source and the copy do not share one
 * list. Validate runs the base checks and then the culture codes, targets and words in that order.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Weldefen.CoolendarPublicApi.DataContracts.Properties;

    [DataContract]
    public class PublicCalendarFilter : Filter, IEquatable<PublicCalendarFilter>
    {
        #region Defaults

        public static readonly bool? DefaultIsRecommended = null;

        public const PublicCalendarSearchTargets DefaultSearchTargets = PublicCalendarSearchTargets.All;

        #endregion

        #region Constructors and Destructor

        public PublicCalendarFilter()
        {
        }

        public PublicCalendarFilter(bool createDefault)
            : base(createDefault)
        {
        }

        public PublicCalendarFilter(PublicCalendarFilter objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // A null list is the reset state, and ValidateCultureCodes accepts null, so the
            // default filter passes that check.
            CultureCodes = null;
            IsRecommended = DefaultIsRecommended;
            SearchTargets = DefaultSearchTargets;
            SearchWords = null;
        }

        #endregion

        #region Properties

        [DataMember]
        public IList<string> CultureCodes { get { return cultureCodes; } set { SetProperty(ref cultureCodes, value); } }
        private IList<string> cultureCodes;

        [DataMember]
        public bool? IsRecommended { get { return isRecommended; } set { SetProperty(ref isRecommended, value); } }
        private bool? isRecommended;

        [DataMember]
        public PublicCalendarSearchTargets SearchTargets { get { return searchTargets; } set { SetProperty(ref searchTargets, value); } }
        private PublicCalendarSearchTargets searchTargets;

        [DataMember]
        public string SearchWords { get { return searchWords; } set { SetProperty(ref searchWords, value); } }
        private string searchWords;

        #endregion

        #region Normalization

        public override void Normalize()
        {
            base.Normalize();

            // Each code is normalized before the blank test, so an entry that normalizes to blank
            // is dropped. Distinct then compares the normalized strings, so two entries that
            // normalize alike keep only the first. ToArray replaces the caller's list with a
            // fixed-size array.
            if (CultureCodes != null)
                CultureCodes = CultureCodes
                    .Select(p => Culture.NormalizeCode(p))
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Distinct()
                    .ToArray();

            SearchWords = NormalizeSearchWords(SearchWords);
        }

        #endregion

        #region Import

        public void Import(PublicCalendarFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            // Copying with ToArray keeps later changes to the source list out of this filter, and
            // a null list stays null.
            if (objectToImport.CultureCodes != null)
                CultureCodes = objectToImport.CultureCodes.ToArray();
            else
                CultureCodes = null;

            IsRecommended = objectToImport.IsRecommended;
            SearchTargets = objectToImport.SearchTargets;
            SearchWords = objectToImport.SearchWords;
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            // Only targets and words feed the hash; culture codes, IsRecommended and base state
            // are left out. Equal filters still get equal hashes, since Equals also compares
            // targets and words.
            return (int)SearchTargets ^ (SearchWords == null ? -1 : SearchWords.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PublicCalendarFilter);
        }

        public bool Equals(PublicCalendarFilter other)
        {
            if (other == null)
                return false;

            // The two culture lists are compared through the static DataContractBase.Equals, and
            // the nullable flag, targets and words are compared directly.
            return
                base.Equals(other) &&
                DataContractBase.Equals(CultureCodes, other.CultureCodes) &&
                (IsRecommended == other.IsRecommended) &&
                (SearchTargets == other.SearchTargets) &&
                (SearchWords == other.SearchWords);
        }

        #endregion

        #region Validation

        public static void ValidateCultureCodes(IList<string> cultureCodes)
        {
            // A null or empty list passes. Otherwise every entry goes through Culture.ValidateCode
            // and the first bad one throws, including a blank entry when Normalize has not run.
            if (cultureCodes != null)
                foreach (var cultureCode in cultureCodes)
                    Culture.ValidateCode(cultureCode);
        }

        public void ValidateCultureCodes()
        {
            ValidateCultureCodes(CultureCodes);
        }

        public static void ValidateSearchTargets(PublicCalendarSearchTargets searchTargets)
        {
            // Only None is rejected here, and every other value passes.
            if (searchTargets == PublicCalendarSearchTargets.None)
                throw new ArgumentException(Resources.S_SearchTargetsCanNotBeZero);
        }

        public void ValidateSearchTargets()
        {
            ValidateSearchTargets(SearchTargets);
        }

        public void ValidateSearchWords()
        {
            ValidateSearchWords(SearchWords);
        }

        public override void Validate()
        {
            base.Validate();

            ValidateCultureCodes();
            ValidateSearchTargets();
            ValidateSearchWords();
        }

        #endregion
    }
}
