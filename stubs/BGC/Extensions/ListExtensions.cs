// Replacement for the maker's tools library (BGC.Extensions): list extensions.
using System.Collections.Generic;

namespace BGC.Extensions
{
    public static class ListExtensions
    {
        /// <summary>Shuffles the list in place (Fisher-Yates) with the given random source.</summary>
        public static void Shuffle<T>(this IList<T> list, System.Random randomizer)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = randomizer.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
