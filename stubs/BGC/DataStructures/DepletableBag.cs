// Replacement for the maker's tools library (BGC.DataStructures.Generic): a bag drawn without replacement.
using System;
using System.Collections.Generic;

namespace BGC.DataStructures.Generic
{
    /// <summary>
    /// Each added value is drawn once, in random order, until the bag is empty; Reset puts every
    /// value back. With AutoRefill, drawing from an empty bag refills it first.
    /// </summary>
    public class DepletableBag<T>
    {
        private readonly System.Random randomizer;
        private readonly List<T> values = new List<T>();
        private readonly List<T> available = new List<T>();

        public bool AutoRefill { get; set; }

        /// <summary>The number of values the bag holds, drawn or not.</summary>
        public int Count => values.Count;

        public DepletableBag(System.Random randomizer)
        {
            this.randomizer = randomizer;
        }

        public void Add(T value)
        {
            values.Add(value);
            available.Add(value);
        }

        public void Reset()
        {
            available.Clear();
            available.AddRange(values);
        }

        /// <summary>Puts a drawn value back so it can be drawn again.</summary>
        public bool ReplenishValue(T value)
        {
            if (!values.Contains(value) || available.Contains(value))
            {
                return false;
            }

            available.Add(value);
            return true;
        }

        public T PopNext()
        {
            if (available.Count == 0)
            {
                if (!AutoRefill || values.Count == 0)
                {
                    throw new InvalidOperationException("DepletableBag is empty");
                }

                Reset();
            }

            int index = randomizer.Next(available.Count);
            T value = available[index];
            available.RemoveAt(index);
            return value;
        }
    }
}
