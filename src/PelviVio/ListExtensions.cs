/*
 * Picks, removes or inserts list items at a random index, using either UnityEngine.Random or a
 * supplied RetroRandom. Unity's integer Range excludes its maximum, so Range(0, Count) always
 * gives a valid index. Picking or removing from an empty list throws InvalidOperationException.
 * Insertion draws from Count + 1 slots, so it can append and works on an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelviVio
{
	public static class ListExtensions
	{
		public static T Random<T>(this IList<T> list)
		{
			if(list.Count < 1)
				throw new System.InvalidOperationException("Cannot random from an empty list");

			return list[UnityEngine.Random.Range(0, list.Count)];
		}

        public static T Random<T>(this IList<T> list, RetroRandom random)
        {
            if (list.Count < 1)
                throw new System.InvalidOperationException("Cannot random from an empty list");

            // The drawn value is used directly as the index.
            return list[random.Range(0, list.Count)];
        }

        public static T RandomAndRemove<T>(this IList<T> list)
		{
			if(list.Count < 1)
				throw new System.InvalidOperationException("Cannot random and remove from an empty list");

			int rand = UnityEngine.Random.Range(0, list.Count);
			T value = list[rand];
			list.RemoveAt(rand);

			return value;
		}

        public static T RandomAndRemove<T>(this IList<T> list, RetroRandom random)
        {
            if (list.Count < 1)
                throw new System.InvalidOperationException("Cannot random and remove from an empty list");

            int rand = random.Range(0, list.Count);
            T value = list[rand];
            list.RemoveAt(rand);

            return value;
        }

        public static int InsertAtRandom<T>(this IList<T> list, T item)
		{
			// With 3 items this draws from 0–3, and 3 appends the item at the end. The chosen
			// index is returned.
			int rand = UnityEngine.Random.Range(0, list.Count + 1);
			list.Insert(rand, item);

			return rand;
		}

        public static int InsertAtRandom<T>(this IList<T> list, T item, RetroRandom random)
        {
            int rand = random.Range(0, list.Count + 1);
            list.Insert(rand, item);

            return rand;
        }
    }
}
