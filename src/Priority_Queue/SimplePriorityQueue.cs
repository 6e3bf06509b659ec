/*
 * Fixes the priority type of the generic simple priority queue to float, passing any comparer on
 * to the base class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Priority_Queue
{
	public class SimplePriorityQueue<TItem> : SimplePriorityQueue<TItem, float>
	{
		public SimplePriorityQueue() { }
		public SimplePriorityQueue(IComparer<float> comparer) : base(comparer) { }
		public SimplePriorityQueue(Comparison<float> comparer) : base(comparer) { }
	}

} 
