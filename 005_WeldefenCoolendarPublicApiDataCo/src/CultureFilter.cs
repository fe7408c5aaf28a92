/*
 * Carries the search settings for looking up cultures: which targets to search and the words to
 * search for, on top of the shared Filter state. ResetToDefaults sets all targets and no words.
 * Normalize passes the words through the inherited NormalizeSearchWords. Validate runs the base
 * checks, then rejects a None target value, then checks the words. Import copies the base state
 * before the two fields, and Equals and GetHashCode both work from SearchTargets and SearchWords.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Weldefen.CoolendarPublicApi.DataContracts.Properties;

    [DataContract]
    public class CultureFilter : Filter, IEquatable<CultureFilter>
    {
        #region Defaults

        public const CultureSearchTargets DefaultSearchTargets = CultureSearchTargets.All;

        #endregion

        #region Constructors and Destructor

        public CultureFilter()
        {
        }

        public CultureFilter(bool createDefault)
            : base(createDefault)
        {
        }

        public CultureFilter(CultureFilter objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // The reset gives all targets with null words. A filter left at None would fail
            // ValidateSearchTargets.
            SearchTargets = DefaultSearchTargets;
            SearchWords = null;
        }

        #endregion

        #region Properties

        [DataMember]
        public CultureSearchTargets SearchTargets { get { return searchTargets; } set { SetProperty(ref searchTargets, value); } }
        private CultureSearchTargets searchTargets;

        [DataMember]
        public string SearchWords { get { return searchWords; } set { SetProperty(ref searchWords, value); } }
        private string searchWords;

        #endregion

        #region Normalization

        public override void Normalize()
        {
            base.Normalize();

            SearchWords = NormalizeSearchWords(SearchWords);
        }

        #endregion

        #region Import

        public void Import(CultureFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            SearchTargets = objectToImport.SearchTargets;
            SearchWords = objectToImport.SearchWords;
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            // The enum value is XORed with the words' hash, or with -1 when there are no words, so
            // All with null words gives (int)All ^ -1. Base state is left out, which still gives
            // equal filters equal hashes.
            return (int)SearchTargets ^ (SearchWords == null ? -1 : SearchWords.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CultureFilter);
        }

        public bool Equals(CultureFilter other)
        {
            if (other == null)
                return false;

            return
                base.Equals(other) &&
                (SearchTargets == other.SearchTargets) &&
                (SearchWords == other.SearchWords);
        }

        #endregion

        #region Validation

        public static void ValidateSearchTargets(CultureSearchTargets searchTargets)
        {
            // Only the None value is rejected, and every other value passes this check.
            if (searchTargets == CultureSearchTargets.None)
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

            // Targets are checked before words, so when both are wrong the targets error is the
            // one thrown.
            ValidateSearchTargets();
            ValidateSearchWords();
        }

        #endregion
    }
}
