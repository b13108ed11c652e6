/*
 * Returns every k-element combination of a sequence in source order, built recursively by pairing
 * each element with the combinations of the elements that follow it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratezo.Shared.Utilities
{
    public static class ListExtensions
    {
        public static IEnumerable<T[]> Combinations<T>(this IEnumerable<T> elements, int k)
        {
            if(elements == null)
            {
                throw new System.ArgumentNullException("elements");
            }

            if(k < 0)
            {
                throw new System.ArgumentOutOfRangeException("k");
            }

            var combinations = new List<T[]>();

            // A k of 0 gives exactly one empty array, and a k larger than the count gives none;
            // for example, {a, b, c} with k 2 gives [a,b], [a,c] and [b,c].
            if(k == 0)
            {
                combinations.Add(new T[0]);
            }
            else
            {
                int skip = 1;

                // Skip re-enumerates the source at every level, so the sequence must yield the
                // same elements each time it is enumerated.
                foreach(var element in elements)
                {
                    combinations.AddRange(elements.Skip(skip++).Combinations(k - 1).Select(combination => new[] { element }.Concat(combination).ToArray()));
                }
            }

            return combinations;
        }
    }
}
