/*
 * A mutable pair compared by content: Equals and GetHashCode both read the two items, so equal
 * pairs work as one dictionary or set key, but changing an item after insertion changes its hash.
 */
using System;
using System.Collections.Generic;

namespace Eppy
{
    /// <summary>
    /// A mutable pair of values compared by content.
    /// </summary>
    [Serializable]
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public Tuple()
        {
        }

        public Tuple(T1 aItem1, T2 aItem2)
        {
            Item1 = aItem1;
            Item2 = aItem2;
        }

        public override bool Equals(object aObj)
        {
            // Null or any object that isn't this pair type counts as unequal.
            Tuple<T1, T2> lOther = aObj as Tuple<T1, T2>;
            if (lOther == null)
            {
                return false;
            }
            return EqualityComparer<T1>.Default.Equals(Item1, lOther.Item1) && EqualityComparer<T2>.Default.Equals(Item2, lOther.Item2);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Item1, Item2);
        }

        public override string ToString()
        {
            // A null item prints as nothing, e.g. "(3, )".
            return "(" + Item1 + ", " + Item2 + ")";
        }
    }
}
