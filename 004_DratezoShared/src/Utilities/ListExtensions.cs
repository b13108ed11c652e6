namespace Dratezo.Shared.Utilities
{
#nullable enable

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extension Methods on IList.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Combinations.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="elements">The elements to combine.</param>
        /// <param name="k">K.</param>
        /// <returns>The combination of elements.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="elements"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when <paramref name="k"/> is under 0.</exception>
        public static IEnumerable<T[]> Combinations<T>(this IEnumerable<T> elements, int k)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            if (k < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(k));
            }

            var result = new List<T[]>();

            if (k == 0)
            {
                // k = 0 yields exactly one empty combination, even for an empty input.
                result.Add(Array.Empty<T>());
            }
            else
            {
                // skipCount counts the elements already passed, so each recursion only sees later
                // elements, keeping order without repeats. Example: [a, b, c] with k = 2 gives [a,
                // b], [a, c], [b, c].
                var skipCount = 1;
                using var enumerator = elements.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var element = enumerator.Current;
                    // Skip re-enumerates elements at every level, so the source must yield the
                    // same sequence each time it is enumerated.
                    result.AddRange(Combinations(elements.Skip(skipCount++), k - 1).Select(combination => new[] { element }.Concat(combination).ToArray()));
                }
            }

            return result;
        }
    }
}
