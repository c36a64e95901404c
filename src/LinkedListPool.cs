using System.Collections.Generic;

/// <summary>
/// A pool of linked-list nodes, so queues that are filled and emptied every frame don't allocate.
/// </summary>
public static class LinkedListPool<T>
{
	private static readonly Stack<LinkedListNode<T>> pool = new Stack<LinkedListNode<T>>();

	/// <summary>
	/// Takes the node out of its list (if any) and keeps it for reuse.
	/// </summary>
	public static void Push(LinkedListNode<T> node)
	{
		if (node == null)
		{
			return;
		}
		if (node.List != null)
		{
			node.List.Remove(node);
		}
		node.Value = default(T);
		pool.Push(node);
	}

	/// <summary>
	/// A free node holding the value (from the pool when it has one).
	/// </summary>
	public static LinkedListNode<T> Pop(T value)
	{
		if (pool.Count > 0)
		{
			LinkedListNode<T> node = pool.Pop();
			node.Value = value;
			return node;
		}
		return new LinkedListNode<T>(value);
	}

	/// <summary>
	/// Adds the value at the end of the list in a pooled node and returns the node.
	/// </summary>
	public static LinkedListNode<T> AddLast(LinkedList<T> list, T value)
	{
		LinkedListNode<T> node = Pop(value);
		list.AddLast(node);
		return node;
	}

	public static int Count
	{
		get { return pool.Count; }
	}
}
