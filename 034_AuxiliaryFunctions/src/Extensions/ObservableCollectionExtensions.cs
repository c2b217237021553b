using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace AuxiliaryFunctions.Extensions
{
    /// <summary>
    /// Helpers that sync ObservableCollections in place, so bound views get change notices.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
		/// <summary>
		/// Makes me match other in content and order. An empty me just appends. Value types need
		/// equal counts and are copied by index. Reference types are removed, moved or inserted,
		/// which keeps existing instances.
		/// </summary>
		public static void Assign<T>(this ObservableCollection<T> me, ObservableCollection<T> other)
		{
			if (me.Count == 0)
			{
				foreach (T item in other)
				{
					me.Add(item);
				}
				return;
			}
			if (typeof(T).IsValueType)
			{
				if (me.Count != other.Count)
				{
					throw new ArgumentException("Assign for value types only accepts the identical number of elements in the collection.");
				}
				for (int i = 0, n = other.Count; i < n; ++i)
				{
					me[i] = other[i];
				}
				return;
			}

			// Reverse to eliminate superfluous items
			for (int i = me.Count - 1; i >= 0; --i)
			{
				if (!other.Contains(me[i]))
				{
					me.RemoveAt(i);
				}
			}

			// Last, either move or insert items in order
			for (int i = 0, n = other.Count; i < n; ++i)
			{
				var o = other[i];   // We need to figure out what to do with this item
				var j = me.Skip(i).ToList().IndexOf(o);  // Do we already have it?
				if (j >= 0)
				{
					me.Move(j + i, i);      // Yes -- move it
				}
				else
				{
					me.Insert(i, o);    // No -- insert it
				}
			}
			while (me.Count > other.Count)
			{
				me.RemoveAt(me.Count - 1);
			}
		}

        public static bool ContentDifferent<T>(this ObservableCollection<T> me, ObservableCollection<T> other)
		{
			bool ContentDifferent()
			{
				for (int i = 0, n = me.Count; i < n; ++i)
				{
					if (!object.Equals(me[i], other[i]))
					{
						return true;
					}
				}
				return false;
			}
			// The count check runs first, so the loop never indexes past the end of other.
			return me.Count != other.Count || ContentDifferent();
		}

		/// <summary>
		/// Adds the same defaultValue count times; for reference types every slot holds one shared
		/// instance. A count of 0 or less leaves me empty.
		/// </summary>
		public static void SetDefaults<T>(this ObservableCollection<T> me, T defaultValue, int count)
		{
			me.Clear();
			for (int i = 0; i < count; ++i)
			{
				me.Add(defaultValue);
			}
		}
	}
}
