/*
 * Immutable directed graph stored as two adjacency maps: ArrowsTo gives each node's dependencies
 * and ArrowsFrom the nodes that depend on it. Make and Generate build it. JoinNodes and JoinCycles
 * return new graphs in which groups of nodes are merged into one node, which is how cycles are
 * collapsed so Sort can place dependencies before dependents. FindPath and HasCycle search along
 * ArrowsTo.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Utilities;

namespace TreeLanguage.Core.Graphing
{
	public class GroupingGraph<T>
	{
		public IReadOnlyDictionary<T, ImmutableHashSet<T>> ArrowsTo { get; }
		public IReadOnlyDictionary<T, ImmutableHashSet<T>> ArrowsFrom { get; }

		public IEnumerable<(T from, T to)> Arrows => GetArrows();
		public IEnumerable<T> Nodes => ArrowsTo.Keys;

		private GroupingGraph(IReadOnlyDictionary<T, ImmutableHashSet<T>> arrowsTo, IReadOnlyDictionary<T, ImmutableHashSet<T>> arrowsFrom)
		{
			this.ArrowsTo = arrowsTo;
			this.ArrowsFrom = arrowsFrom;
		}

		private IEnumerable<(T from, T to)> GetArrows()
		{
			return ArrowsTo.SelectMany(kvp => kvp.Value.Select(val => (kvp.Key, val)));
		}

		public static GroupingGraph<T> Make(IEnumerable<T> nodeList, IEnumerable<(T from, T to)> dependencies)
		{
			var arrowsTo = new Dictionary<T, ImmutableHashSet<T>.Builder>();
			var arrowsFrom = new Dictionary<T, ImmutableHashSet<T>.Builder>();
			foreach (T node in nodeList)
			{
				// Every node gets empty sets first, so nodes without arrows still appear; an arrow
				// naming a node outside nodeList throws from the dictionary indexer.
				arrowsTo[node] = ImmutableHashSet.CreateBuilder<T>();
				arrowsFrom[node] = ImmutableHashSet.CreateBuilder<T>();
			}

			foreach (var (from, to) in dependencies)
			{
				// Self-arrows are dropped, and repeated arrows collapse because the targets are
				// sets.
				if (!from.Equals(to))
				{
					arrowsTo[from].Add(to);
					arrowsFrom[to].Add(from);
				}
			}

			return new GroupingGraph<T>(
				arrowsTo.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToImmutable()),
				arrowsFrom.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToImmutable())
			);
		}

		public static GroupingGraph<T> Generate(IEnumerable<T> nodeList, Func<T, IEnumerable<T>> getDependencies)
		{
			return GroupingGraph<T>.Make(nodeList, nodeList.SelectMany(n => getDependencies(n).Select(d => (n, d))));
		}

		public GroupingGraph<T> JoinNodes(IReadOnlyCollection<T> nodes, T newNode)
		{
			// Zero or one node leaves nothing to merge, so the same graph is returned.
			if (nodes.Count <= 1) return this;

			var nodeSet = new HashSet<T>(nodes);
			var arrows = new List<(T from, T to)>();
			// Arrows inside the group are dropped, arrows into it point at newNode, and arrows out
			// of it start from newNode. For group {b, c}, the arrows a→b, b→c and c→d become a→n
			// and n→d.
			foreach (var arrow in Arrows)
			{
				if (!nodeSet.Contains(arrow.from))
				{
					if (!nodeSet.Contains(arrow.to))
					{
						arrows.Add(arrow);
					}
					else
					{
						arrows.Add((arrow.from, newNode));
					}
				}
				else if (!nodeSet.Contains(arrow.to))
				{
					arrows.Add((newNode, arrow.to));
				}
			}

			var newNodeList = new HashSet<T>(Nodes);
			newNodeList.ExceptWith(nodes);
			newNodeList.Add(newNode);
			return GroupingGraph<T>.Make(newNodeList.ToList(), arrows);
		}

		public GroupingGraph<T> JoinCycles(Func<IReadOnlyCollection<T>, T> joinNodes)
		{
			var pending = new HashSet<T>(Nodes);
			var groups = new DisjointSets<T>();
			var callstack = new NonRecursiveStackSet<T>();

			// Depth-first walk: reaching a node already on the call stack means the stack from its
			// top down to that node is a cycle, and those nodes are joined. For a→b→a, the stack
			// holds a, b; meeting a again joins b and a.
			void define(T node)
			{
				if (callstack.Contains(node))
				{
					var items = callstack.CallStackTo(node);
					groups.Join(items);
					return;
				}

				callstack.Push(node);
				foreach (var dependency in ArrowsTo[node])
				{
					define(dependency);
				}
				callstack.Pop();
				pending.Remove(node);
			}

			while (pending.Count > 0)
			{
				var node = pending.First();
				define(node);
			}

			var result = this;
			// Overlapping cycles already share one group, so each merged group becomes a single
			// node named by joinNodes.
			foreach (var group in groups.Where(g => g.Count > 1))
			{
				result = result.JoinNodes(group, joinNodes(group));
			}

			return result;
		}

		/// <summary>
		/// Requires an acyclic graph: a node leaves pending only after its dependencies are
		/// visited, so a cycle would recurse without end.
		/// </summary>
		public IReadOnlyList<T> Sort()
		{
			var pending = new HashSet<T>(Nodes);
			var result = new List<T>();

			void define(T node)
			{
				if (!pending.Contains(node)) return;
				foreach (var dependency in ArrowsTo[node])
				{
					define(dependency);
				}
				// Post-order: a node is added only after all its dependencies, so for a→b the
				// result is b, a.
				result.Add(node);
				pending.Remove(node);
			}

			while (pending.Count > 0)
			{
				var node = pending.First();
				define(node);
			}

			return result;
		}

		/// <summary>
		/// Returns the first path found from node to dependency, both ends included, or an empty
		/// list; visited stops the search from looping. For a→b→c, FindPath(a, c) gives a, b, c.
		/// </summary>
		private ILinkedList<T> FindPath(T node, T dependency, ImmutableHashSet<T> visited)
		{
			if (node.Equals(dependency))
			{
				return LinkedList.Unit(node);
			}

			foreach (var nextNode in ArrowsTo[node])
			{
				if (!visited.Contains(nextNode))
				{
					var path = FindPath(nextNode, dependency, visited.Add(nextNode));
					if (!path.IsEmpty)
					{
						return LinkedList.Cons(node, path);
					}
				}
			}

			return LinkedList.Empty<T>();
		}

		public ILinkedList<T> FindPath(T node, T dependency)
		{
			// The start node counts as visited, so the search does not pass back through it.
			return FindPath(node, dependency, ImmutableHashSet.Create(node));
		}

		public bool HasCycle()
		{
			// An arrow from→to lies on a cycle exactly when some path leads from to back to from.
			foreach (var arrow in Arrows)
			{
				if (!FindPath(arrow.to, arrow.from).IsEmpty)
				{
					return true;
				}
			}
			return false;
		}
	}
}
