/*
 * Stack paired with a set so Contains runs in constant time. CallStackTo yields items from the top
 * down to and including the given item, so it should be called only for an item that Contains
 * reports. Items are expected to be distinct, because Pop removes the popped item from the set.
 */
using System.Collections.Generic;
using Utilities;

namespace TreeLanguage.Core.Graphing
{
	public class NonRecursiveStackSet<T>
	{
		private readonly HashSet<T> Set = new HashSet<T>();
		private ILinkedList<T> List = LinkedList.Empty<T>();

		public void Push(T item)
		{
			Set.Add(item);
			List = LinkedList.Cons(item, List);
		}

		public void Pop()
		{
			Set.Remove(List.Head);
			List = List.Tail;
		}

		public T Peek()
		{
			return List.Head;
		}

		public bool Contains(T item)
		{
			return Set.Contains(item);
		}

		public IEnumerable<T> CallStackTo(T item)
		{
			ILinkedList<T> current = List;
			while (!current.Head.Equals(item))
			{
				yield return current.Head;
				current = current.Tail;
			}
			yield return item;
		}
	}
}
