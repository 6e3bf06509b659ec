/*
 * Random picks built on UnityEngine.Random: a uniform pick from a list or an array, and a weighted
 * pick that walks items and weights in step. A null or empty list or array gives default(T).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.Utilities
{
    public static class RandomTools
    {
        public static T GetRandomItem<T>(this List<T> p_list)
        {
            if (p_list == null || p_list.Count == 0)
            {
                return default(T);
            }


            // Random.Range with int arguments excludes the maximum, so the index runs from 0 to
            // Count - 1.
            return p_list[Random.Range(0, p_list.Count)];
        }

        public static T GetRandomItem<T>(T[] p_array)
        {
            if (p_array == null || p_array.Length == 0)
            {
                return default(T);
            }

            return p_array[Random.Range(0, p_array.Length)];
        }

 
        public static T GetRandomItemFromWeightedList<T>(IEnumerable<T> p_list, IEnumerable<float> p_weights)
        {
            float total = 0f;
            foreach (var weight in p_weights)
            {
                total += weight;
            }

            // p_weights is enumerated twice, once for the total and once here, so it must give the
            // same values each time it is read.
            using (var listEnumerator = p_list.GetEnumerator())
            {
                using (var weightsEnumerator = p_weights.GetEnumerator())
                {
                    // The draw lands in [0, total], and weights are subtracted until it falls
                    // inside one. With weights 1 and 3 (total 4), a draw of 2.5 skips the first
                    // item (2.5 ≥ 1, leaving 1.5) and picks the second (1.5 < 3). A draw equal to
                    // total, or items running out first, gives default(T).
                    float value = total * Random.value;
                    while (listEnumerator.MoveNext() && weightsEnumerator.MoveNext())
                    {
                        float weight = weightsEnumerator.Current;
                        if (value < weight)
                        {
                            return listEnumerator.Current;
                        }

                        value -= weight;
                    }
                }
            }

            return default(T);
        }
    }
}
