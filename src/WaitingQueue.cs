using System;
using System.Collections.Generic;
using System.Linq;

namespace O365Audit
{
	/// <summary>
	/// Class For Watining Queue, It's a special list which can support enque and dequeue function.
	/// <Inherits>List/></Inherits>
	/// </summary>
	/// <typeparam name="T">Object type of the Queue</typeparam>
	public class WaitingQueue<T> : List<T>
	{
		/// <summary>
		/// List methods that add or reorder items are hidden with new and throw, so items enter
		/// only through Enqueue and leave in first-in, first-out order.
		/// </summary>
		public new void Add(T item)
		{
			throw new NotSupportedException();
		}

		public new void AddRange(IEnumerable<T> collection)
		{
			throw new NotSupportedException();
		}

		public new void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		public new void InsertRange(int index, IEnumerable<T> collection)
		{
			throw new NotSupportedException();
		}

		public new void Reverse()
		{
			throw new NotSupportedException();
		}

		public new void Reverse(int index, int count)
		{
			throw new NotSupportedException();
		}

		public new void Sort()
		{
			throw new NotSupportedException();
		}

		public new void Sort(Comparison<T> comparison)
		{
			throw new NotSupportedException();
		}

		public new void Sort(IComparer<T> comparer)
		{
			throw new NotSupportedException();
		}

		public new void Sort(int index, int count, IComparer<T> comparer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Add item to the queue
		/// </summary>
		public void Enqueue(T item)
		{
			// Items are appended at the end; Dequeue and Peek take from index 0.
			base.Add(item);
		}


		/// <summary>
		/// Dequeue item from queue
		/// </summary>
		public T Dequeue()
		{
			// An empty queue throws ArgumentOutOfRangeException here; check Count first.
			T obj = base[0];
			// RemoveAt(0) shifts every remaining item, so each dequeue costs time in proportion to
			// the queue length.
			RemoveAt(0);
			// A full garbage collection is forced on every dequeue.
			GC.Collect();
			return obj;
		}

		/// <summary>
		/// Perk current item from queue
		/// </summary>
		public T Peek()
		{
			// Like Dequeue, this throws on an empty queue.
			return base[0];
		}

	}
}
