/*
 * Describes one sort condition, a target of the struct type T plus a direction, as a data contract
 * that can be frozen, copied, compared and validated. Both setters go through the base
 * SetProperty, so after Freeze neither the properties nor Import can change it. Validate checks
 * that the target and the direction are defined members of their enums.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// Sort condition: the target to sort by (an enum of sort targets) and the direction.
    /// </summary>
    [DataContract]
    public class Sort<T> : DataContractBase, IEquatable<Sort<T>> where T : struct
    {
        T target;
        ListSortDirection direction;

        public Sort()
        {
        }

        public Sort(bool createDefault) : base(createDefault)
        {
        }

        public Sort(Sort<T> objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// The default condition is ascending with the target whose underlying value is zero.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Target = default(T);
            Direction = ListSortDirection.Ascending;
        }

        [DataMember]
        public T Target
        {
            get { return target; }
            set { SetProperty(ref target, value); }
        }

        [DataMember]
        public ListSortDirection Direction
        {
            get { return direction; }
            set { SetProperty(ref direction, value); }
        }

        public void Import(Sort<T> objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            Target = objectToImport.Target;
            Direction = objectToImport.Direction;
        }

        public override int GetHashCode()
        {
            // Ascending is 0 and Descending 1 in ListSortDirection, so the direction flips only
            // the lowest bit of the target's hash.
            return Target.GetHashCode() ^ (int)Direction;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Sort<T>);
        }

        public bool Equals(Sort<T> other)
        {
            if (other == null)
            {
                return false;
            }

            // base.Equals requires the same concrete type, so an instance of a derived type never
            // equals a plain Sort<T> holding the same values.
            return base.Equals(other) &&
                Target.Equals(other.Target) &&
                Direction == other.Direction;
        }

        public static void ValidateTarget(T target)
        {
            // The check runs only when T is an enum; for any other struct every target passes. A
            // target whose value is not a declared member, such as 99 for an enum declaring only 0
            // to 2, throws.
            if (typeof(T).IsEnum && !Enum.IsDefined(typeof(T), target))
            {
                throw new ArgumentException(string.Format("The sort target '{0}' is not known.", target));
            }
        }

        public void ValidateTarget()
        {
            ValidateTarget(Target);
        }

        public static void ValidateDirection(ListSortDirection direction)
        {
            // Catches values such as (ListSortDirection)2 that fall outside Ascending and
            // Descending.
            if (!Enum.IsDefined(typeof(ListSortDirection), direction))
            {
                throw new ArgumentException(string.Format("The sort direction '{0}' is not known.", direction));
            }
        }

        public void ValidateDirection()
        {
            ValidateDirection(Direction);
        }

        public override void Validate()
        {
            base.Validate();
            ValidateTarget();
            ValidateDirection();
        }
    }
}
