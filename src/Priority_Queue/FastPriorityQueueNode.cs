/*
 * Queue item base storing a float priority and the item's queue index.
 */
namespace Priority_Queue
{
    public class FastPriorityQueueNode
    {
        public float Priority { get; protected internal set; }
        public int QueueIndex { get; internal set; }
    }
}
