using System;
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// The numbers from <paramref name="from"/> up to, not including, <paramref name="to"/>.
        /// </summary>
        public static IEnumerable<int> Through(this int from, int to)
        {
            for (var i = from; i < to; i++)
            {
                yield return i;
            }
        }
    }
}
