namespace Priority_Queue
{
    /// <summary>
    /// The IPriorityQueue interface.  This is mainly here for purists, and in case I decide to add more implementations later.
    /// For speed purposes, it is actually recommended that you *don't* access the priority queue through this interface, since the JIT can
    /// (theoretically?) optimize method call away on methods. Not sure if JIT can actually do that yet.
    /// </summary>
    /// <typeparam name="TItem">The enqueued item.</typeparam>
    /// <typeparam name="TPriority">The priority to use for enqueueing.</typeparam>
    public interface IPriorityQueue<TItem, in TPriority> : System.Collections.Generic.IEnumerable<TItem> where TPriority : System.IComparable<TPriority>
    {
        /// <summary>
        /// Enqueue a node to the priority queue.  Lower values are placed in front. Ties are broken by first-in-first-out.
        /// This queue automatically resizes itself, so there's no concern of the queue becoming 'full'.
        /// Duplicates and null-values are allowed.
        /// O(lg n)
        /// </summary>
        /// <param name="node">The item to enqueue.</param>
        /// <param name="priority">The priority to enqueue the item.</param>
        void Enqueue(TItem node, TPriority priority);

        /// <summary>
        /// Removes the head of the queue (node with by far the lowest priority; lower priority means more important) and returns it.
        /// If queue is empty, returns default(TItem). Use "Count" to check for queue size.
        /// Note that this does not return the dequeued priority.  
        /// If the dequeued priority is required, simply store it in the item, or use an item of type KeyValuePair&lt;TPriority, TValue&gt;
        /// before enqueueing.  Since KeyValuePair is a struct, there shouldn't be unnecessary heap allocations.
        /// O(lg n)
        /// </summary>
        /// <returns>The head of the priority queue.</returns>
        TItem Dequeue();

        /// <summary>
        /// Returns the head of the queue, without removing it (use Dequeue() for that).
        /// If queue is empty, behavior is undefined.
        /// </summary>
        TItem First { get; }

        /// <summary>
        /// Returns number of items within the priority queue.
        /// Note that this should always be less than or equal to MaxSize.
        /// O(1)
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Resets the queue.  Use this if you want to remove all nodes from the queue.
        /// If you want to completely empty the queue and reset the underlying array
        /// (maybe to save memory?), then you should just reinstantiate the queue (ie, "queue = new FastPriorityQueue&lt;t&gt;")
        /// O(1)
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns whether the given item is in the queue.
        /// O(n)
        /// </summary>
        /// <param name="node">The item to check.</param>
        /// <returns>Whether the item is in the queue.</returns>
        bool Contains(TItem node);

        /// <summary>
        /// Removes an item from the queue. Must find the item by equality (do not include priority). 
        /// Throws InvalidOperationException if the node is not in the queue.
        /// O(n)
        /// </summary>
        /// <param name="node">The item to remove.</param>
        void Remove(TItem node);

        /// <summary>
        /// If the node is already in the queue, updates its priority accordingly (either higher or lower).
        /// If the node isn't already in the queue, enqueues it according to its priority.
        /// Uses the default equality comparer for the item when comparing to other items in the queue.
        /// O(lg n)
        /// </summary>
        /// <param name="node">The item to update.</param>
        /// <param name="priority">The priority to use.</param>
        void UpdatePriority(TItem node, TPriority priority);
    }

    /// <summary>
    /// The IFixedSizePriorityQueue interface.  This is mainly here for purists, and in case I decide to add more implementations later.
    /// </summary>
    /// <typeparam name="TItem">The enqueued item.</typeparam>
    /// <typeparam name="TPriority">The priority to use for enqueueing.</typeparam>
    internal interface IFixedSizePriorityQueue<TItem, in TPriority> : IPriorityQueue<TItem, TPriority>, System.Collections.Generic.IEnumerable<TItem> where TPriority : System.IComparable<TPriority>
    {
        /// <summary>
        /// Resize the queue so it can accept more nodes.  All currently enqueued nodes are remain.
        /// Attempting to decrease the queue size to a size too small to hold the existing nodes results in undefined behavior.
        /// O(n)
        /// </summary>
        /// <param name="maxNodes">The new maximum node count.</param>
        void Resize(int maxNodes);

        /// <summary>
        /// Returns the maximum number of items that can be enqueued at once for this queue.  Once the queue hits this number of items,
        /// any enqueue operation will throw an exception.
        /// O(1)
        /// </summary>
        int MaxSize { get; }
    }
}
