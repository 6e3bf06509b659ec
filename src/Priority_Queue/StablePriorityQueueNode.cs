  
namespace Priority_Queue
{
	/// <summary>
	/// Its InsertionIndex setter is internal, so only this assembly assigns it.
	/// </summary>
	public class StablePriorityQueueNode : FastPriorityQueueNode
	{
		/// <summary>
		/// This is the index in the order that the node was inserted into the queue.  This property is used for 
		/// choosing between two nodes that have the same priorty.
		/// </summary>
		public long InsertionIndex { get; internal set; }
	}
	 
} 
