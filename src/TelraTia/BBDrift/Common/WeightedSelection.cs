using System;
using TelraTia.SeededRandom;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common {
    /// <summary>
    /// Use this class to select weighted items based on a generated or time-based seed.
    /// </summary>
    public static class WeightedSelection {
        /// <summary>
        /// Select weighted item using seeded randomness.
        /// </summary>
        /// <param name="random">Random generator.</param>
        /// <param name="weightedItemList">Dictionary of items and their weights.</param>
        public static T Select<T>(TelraTia.SeededRandom.Random random, Dictionary<T, float> weightedItemList) {
            if (weightedItemList.Count < 1) {
                Debug.LogError("List cannot be empty.");
                return default(T);
            }

            float sumOfWeights = GetSumOfWeights(weightedItemList.Values.ToList());
            // Example: weights {A:1, B:3} give a sum of 4. With rnd 2.5, it drops to 1.5 after A
            // and to -1.5 after B, so B is picked. Which item a value maps to follows the
            // dictionary's enumeration order, so seeded results repeat only if that order is the
            // same.
            float rnd = random.Range(0, sumOfWeights);

            foreach (KeyValuePair<T, float> itemWeightPair in weightedItemList) {
                rnd -= itemWeightPair.Value;
                // Using <= means rnd exactly 0 picks the first item.
                if (rnd <= 0f) {
                    return itemWeightPair.Key;
                }
            }
            // Reached only if the running subtraction never reaches zero. In that case an
            // arbitrary index is drawn instead.
            var result = weightedItemList.ElementAt(random.Range(0, weightedItemList.Count)).Key;
            Debudge.LogWarning("Weighted Selection did not work properly... Please make sure the weights are proper !");
            return result;
        }

        static float GetSumOfWeights(List<float> weights) {
            float sum = 0;
            weights.ForEach((weight) => {
                sum += weight;
            });
            return sum;
        }


    }
}
