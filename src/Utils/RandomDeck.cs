/*
 * Builds a shuffled deck holding every integer in an inclusive range exactly once. Next deals it
 * in order, wrapping to the start and repeating the same order once all values are dealt. A seed
 * of -1 draws from the shared Blocks.Random instead of a new seeded generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blocks.Utils
{
    /*
     * An object that returns a random selection of a list of integers
     */
    public class RandomDeck
    {
        int[] _deck;
        int _index;

        public RandomDeck(int min, int max)
            : this(min, max, -1)
        {
            
        }

        public RandomDeck(int min, int max, int randomSeed)
        {
            _index = 0;
            Random r;
            if (randomSeed != -1)
            {
                r = new Random(randomSeed);
            }
            else
            {
                r = Blocks.Random;
            }
            
            // Reversed bounds are swapped, so (7, 3) gives the same deck as (3, 7).
            if (min > max)
            {
                int temp = min;
                min = max;
                max = temp;
            }

            // Both bounds are included: min 3 and max 7 give 5 cards.
            int length = max - min;
            _deck = new int[length + 1];
            List<int> pool = new List<int>();
            for (int i = min; i <= max; ++i)
            {
                pool.Add(i);
            }
            for (int j = 0; j < _deck.Length; ++j)
            {
                // Each pick removes its value from the pool, so no value repeats; the upper bound
                // of Next is exclusive, keeping the index inside the shrinking pool.
                int nextIndex = r.Next(0, pool.Count);
                _deck[j] = pool[nextIndex];
                pool.RemoveAt(nextIndex);
            }
        }

        public int Next()
        {
            int ret = _deck[_index];
            ++_index;
            if (_index >= _deck.Length)
            {
                _index = 0;
            }
            return ret;
        }
    }
}
