/*
 * Adds two sequence helpers: one keeps the first element for each selected key, and one splits a
 * sequence into chunks of a fixed size and passes each chunk to a result selector. The public
 * Batch checks its arguments as soon as it is called, then picks a path. A collection that fits in
 * one chunk is copied into a single array. Everything else goes through a lazy loop that fills a
 * new array for each chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;

namespace AuxiliaryFunctions.Extensions
{
    public static class LinqExtensions
    {
		/// <summary>
		/// GroupBy buffers the whole source and keeps groups in order of first key appearance, so
		/// the result holds the first item seen for each key; keys are compared as objects with
		/// Equals, so boxed value keys compare by value.
		/// </summary>
		public static IEnumerable<t> DistinctBy<t>(this IEnumerable<t> list, Func<t, object> propertySelector)
		{
			return list.GroupBy(propertySelector).Select(x => x.First());
		}
		public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> source, int size)
		{
			return source.Batch(size, x => x);
		}

		public static IEnumerable<TResult> Batch<TSource, TResult>(
			this IEnumerable<TSource> source,
			int size,
			Func<IEnumerable<TSource>, TResult> resultSelector)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (size <= 0)
				throw new ArgumentOutOfRangeException(nameof(size));
			if (resultSelector == null)
				throw new ArgumentNullException(nameof(resultSelector));

			// Optimize for common data structures, e.g. array or list
			switch (source)
			{
				case ICollection<TSource> collection:
					switch (collection.Count)
					{
						case 0:
							return Enumerable.Empty<TResult>(); // Batching nothing gives nothing
						case int n when n <= size:
							return Batch_Collection(collection, resultSelector); // Can give it out directly as a single batch
					}
					break;

				case IReadOnlyCollection<TSource> roCollection:
					switch (roCollection.Count)
					{
						case 0:
							return Enumerable.Empty<TResult>(); // Batching nothing gives nothing

						case int n when roCollection is IReadOnlyList<TSource> roList && n <= size:
							return Batch_ReadOnlyList(roList, resultSelector);

						// A read-only collection that is not a list cannot be indexed, so it goes
						// through the loop with size n, which yields exactly one batch of all n
						// items.
						case int n when n <= size:
							return source.Batch_(n, resultSelector);
					}
					break;
			}

			return source.Batch_(size, resultSelector);
		}

		private static IEnumerable<TResult> Batch_Collection<TSource, TResult>(
			ICollection<TSource> collection,
			Func<IEnumerable<TSource>, TResult> resultSelector)
		{
			// This is an iterator, so the count is read and the copy made only when the result is
			// enumerated, not when Batch was called.
			TSource[] array = new TSource[collection.Count];
			collection.CopyTo(array, 0);
			yield return resultSelector(array);
		}

		private static IEnumerable<TResult> Batch_ReadOnlyList<TSource, TResult>(
			IReadOnlyList<TSource> roList,
			Func<IEnumerable<TSource>, TResult> resultSelector)
		{
			TSource[] array = new TSource[roList.Count];
			for (int i = 0; i < roList.Count; i++) // Don't use CopyTo here since IReadOnlyList doesn't implement it
				array[i] = roList[i];
			yield return resultSelector(array);
		}

		private static IEnumerable<TResult> Batch_<TSource, TResult>(
			this IEnumerable<TSource> source,
			int size,
			Func<IEnumerable<TSource>, TResult> resultSelector)
		{
			// Example with 10 items and size 4: two full buckets of 4 are yielded inside the loop,
			// and the remaining 2 are yielded after it.
			TSource[] bucket = null;
			var count = 0;

			foreach (var item in source)
			{
				if (bucket == null)
					bucket = new TSource[size];

				bucket[count++] = item;
				if (count != size)
					continue;

				yield return resultSelector(bucket);

				// Each chunk gets a new array, so an array already handed to the selector is never
				// overwritten by later items.
				bucket = null;
				count = 0;
			}

			// Return the last bucket with all remaining elements
			if (bucket != null && count > 0)
			{
				// Shrinks the partial last bucket so the selector sees only real items and no
				// trailing default values.
				Array.Resize(ref bucket, count);
				yield return resultSelector(bucket);
			}
		}

	}
}
