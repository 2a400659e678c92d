using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace CardGames.AI.Common
{
    public static class CardExtensions
    {
        /// <summary>
        /// All the combinations of the subsets of the source set
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<T>> SubSetsOf<T>(this IEnumerable<T> source)
        {
            // An empty set has exactly one subset, the empty one, so the recursion ends with one
            // entry and not with none.
            if (!source.Any())
                return Enumerable.Repeat(Enumerable.Empty<T>(), 1);

            var element = source.Take(1);

            var childSubSets = SubSetsOf(source.Skip(1));
            // Each subset of the rest appears twice, once with the first element in front and once
            // without, so n items give 2^n subsets, e.g. 3 cards give 8.
            var withoutElement = childSubSets.Select(set => element.Concat(set));

            // Subsets holding the first element come first. The work is lazy and is done again on
            // every enumeration.
            return withoutElement.Concat(childSubSets);
        }
    }
}
