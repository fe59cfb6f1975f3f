/*
 * Keeps at most a fixed number of items as a bounded stack. Adds go to the end, and once the count
 * passes the capacity, the oldest item at the front is dropped and handed back. TryPop takes the
 * newest item, so pops run newest first while enumeration runs oldest to newest.
 */
using System.Collections;
using System.Collections.Generic;

namespace App.Buffering
{
	internal class RollingBuffer<T> : IEnumerable<T>, IEnumerable
	{
		private readonly List<T> items;

		private readonly int capacity;

		public RollingBuffer(int capacity)
		{
			this.items = new List<T>();
			this.capacity = capacity;
		}

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		public bool AddEvictOldest(T item, out T evicted)
		{
			this.items.Add(item);
			// With a capacity of 0, the item just added is evicted at once.
			bool flag = this.items.Count > this.capacity;
			bool result;
			if (flag)
			{
				evicted = this.items[0];
				this.items.RemoveAt(0);
				result = true;
			}
			else
			{
				evicted = default(T);
				result = false;
			}
			return result;
		}

		public bool TryPop(out T item)
		{
			bool flag = this.items.Count == 0;
			bool result;
			if (flag)
			{
				item = default(T);
				result = false;
			}
			else
			{
				List<T> list = this.items;
				item = list[list.Count - 1];
				this.items.RemoveAt(this.items.Count - 1);
				result = true;
			}
			return result;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
