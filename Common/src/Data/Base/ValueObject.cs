using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Base
{
    /// <summary>
    /// ValueObject.
    /// </summary>
    public abstract class ValueObject
    {
        /// <summary>
        /// Gets the atomic values.
        /// </summary>
        /// <returns>IEnumerable&lt;System.Object&gt;.</returns>
        protected abstract IEnumerable<object> GetAtomicValues();

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so a subclass instance never equals a base
            // instance even when their values are equal.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            ValueObject? other = (ValueObject)obj;
            // Atomic values are compared pairwise in order, so GetAtomicValues must yield them in
            // a stable order.
            IEnumerator<object> thisValues = GetAtomicValues().GetEnumerator();
            IEnumerator<object> otherValues = other.GetAtomicValues().GetEnumerator();
            // Both sides advance on every pass, so a value left over on either side is seen.
            bool thisHasValue, otherHasValue;
            while ((thisHasValue = thisValues.MoveNext()) & (otherHasValue = otherValues.MoveNext()))
            {
                // A null on one side only means unequal. Two nulls count as equal and skip the
                // Equals call.
                if (((thisValues.Current == null) ^ (otherValues.Current == null)))
                    return false;
                if (thisValues.Current != null && !thisValues.Current.Equals(otherValues.Current))
                    return false;
            }

            return !thisHasValue && !otherHasValue;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // GetAtomicValues must yield at least one value, since Aggregate without a seed throws
            // InvalidOperationException on an empty sequence. XOR ignores order, so (1, 2) and (2,
            // 1) hash alike. Null elements count as 0.
            return GetAtomicValues()
                .Select(x => x == null ? 0 : x.GetHashCode())
                .Aggregate((x, y) => x ^ y);
        }

        /// <summary>
        /// Indicates whether the value objects are equal.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns><c>True</c> if <c>this  <see cref="ValueObject.GetAtomicValues" /></c> is equal to the other; otherwise <c>false</c>.</returns>
        protected static bool EqualOperator(ValueObject? left, ValueObject? right)
        {
            // Unequal when exactly one side is null. Two nulls are equal. These comparisons check
            // references, because the static type here is ValueObject.
            if (left == null ^ right == null)
            {
                return false;
            }
            return left == null || left.Equals(right);
        }

        /// <summary>
        /// Indicates whether the value objects are not equal.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns><c>True</c> if <c>this  <see cref="ValueObject.GetAtomicValues" /></c> is not equal to the other; otherwise <c>false</c>.</returns>
        protected static bool NotEqualOperator(ValueObject? left, ValueObject? right)
        {
            // Intended as the body of a derived type's != operator, paired with EqualOperator for
            // ==.
            return !(EqualOperator(left, right));
        }
    }
}
