namespace UnityThreading
{
	///<summary>
	///All scheduling methods for the order in which registered TaskHandlers should get updated.
	///</summary>
	public enum TaskSortingSystem
	{
		///<summary>
		///The order of the list will never be changed based on the priority but items may still be re-ordered.
		///</summary>
		NeverReorder,
		///<summary>
		///The list is resorted once whenever a new item is added.
		///</summary>
		ReorderWhenAdded,
		///<summary>
		///Everytime the queue is evaluated the list gets resorted (performance heavy)
		///</summary>
		ReorderWhenExecuted,
	}
}
