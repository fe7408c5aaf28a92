/*
 * Holds a paging window, made of a start index and an item count, as a serializable data contract
 * built on DataContractBase. Setters route through SetProperty. Defaults, normalization, import,
 * equality and validation each call the base version first and then handle Index and Count. Static
 * constraints built once in the static constructor require both values to be non-null and at least
 * zero.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics.Contracts;
using Weldefen.CoolendarCommonApi.DataContracts.Data;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    // represents a range of results retrieved from a count
    [DataContract]
    public class Range : DataContractBase, IEquatable<Range>
    {
        #region Default Values
        public const int DefaultIndex = 0;
        public const int DefaultCount = 10;
        #endregion

        #region Public Properties
        // index of the first result to return
        int index;
        [DataMember]
        public int Index
        {
            get { return index; }
            set { SetProperty(ref index, value); }
        }

        // number of items to return
        int count;
        [DataMember]
        public int Count
        {
            get { return count; }
            set { SetProperty(ref count, value); }
        }
        #endregion

        #region Constructors
        public Range() { }

        public Range(bool createDefault) : base(createDefault) { }

        public Range(Range objectToImport) { Import(objectToImport); }
        #endregion

        #region Overriden Functions
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Index = DefaultIndex;
            Count = DefaultCount;
        }

        public override void Normalize()
        {
            base.Normalize();

            // Clamps negatives up to zero, so Index -5 becomes 0. Positive values are left
            // unchanged.
            if (Index < 0)
                Index = 0;

            if (Count < 0)
                Count = 0;
        }

        public void Import(Range objectToImport)
        {
            // The null check comes before base.Import, so a null source fails before any state is
            // copied.
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            Index = objectToImport.Index;
            Count = objectToImport.Count;
        }

        /// <summary>
        /// XOR of the two fields: Index 0 with Count 10 gives 10, and so does Index 10 with Count
        /// 0, so swapped pairs collide. Equal ranges share Index and Count and therefore hash
        /// alike.
        /// </summary>
        public override int GetHashCode() { return (Index ^ Count); }

        /// <summary>
        /// The as cast turns a non-Range argument into null, which the typed overload answers with
        /// false.
        /// </summary>
        public override bool Equals(Object obj) { return Equals(obj as Range); }

        public bool Equals(Range other)
        {
            if (other == null)
                return false;

            return (base.Equals(other) &&
                Index == other.Index &&
                Count == other.Count);
        }

        static DataConstraint IndexConstraint { get; set; }
        static DataConstraint CountConstraint { get; set; }

        /// <summary>
        /// Runs once before Range is first used, so the static validators can rely on both
        /// constraints being set.
        /// </summary>
        static Range()
        {
            IndexConstraint = new DataConstraint()
            {
                Nullable = false,
                MinimumNumber = 0
            };
            CountConstraint = new DataConstraint()
            {
                Nullable = false,
                MinimumNumber = 0
            };
        }

        public static void ValidateIndex(int index) { IndexConstraint.Validate("Index", index); }
        public void ValidateIndex() { ValidateIndex(Index); }

        /// <summary>
        /// Checks the value under the name Count against the zero-minimum, non-nullable rule held
        /// in IndexConstraint.
        /// </summary>
        public static void ValidateCount(int count) { IndexConstraint.Validate("Count", count); }
        public void ValidateCount() { ValidateCount(Count); }

        /// <summary>
        /// Base state is checked first, then Index, then Count.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidateIndex();
            ValidateCount();
        }
        #endregion
    }
}
