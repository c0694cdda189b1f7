/*
 * Builds an immutable one-to-one map by filling a forward and a reverse dictionary in one pass
 * over the pairs. Mirror swaps the two dictionaries to look up in the other direction without
 * copying. MaybeRight returns a Maybe instead of throwing on a missing key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Utilities
{
	public interface IImmutableBijection<A, B>
	{
		IImmutableBijection<B, A> Mirror();
		IMaybe<B> MaybeRight(A left);
	}

	public static class ImmutableBijection
	{
		/// <summary>
		/// Throws ArgumentException when two keys map to the same value, since the map would then
		/// not be one-to-one.
		/// </summary>
		public static IImmutableBijection<A, B> ToImmutableBijection<A, B>(this IEnumerable<KeyValuePair<A, B>> source)
		{
			var right = ImmutableDictionary.CreateBuilder<A, B>();
			var left = ImmutableDictionary.CreateBuilder<B, A>();
			foreach (var pair in source)
			{
				// A repeated key is rejected before anything is added; for example, (1,a) followed
				// by (1,b) fails at the second pair.
				if (right.ContainsKey(pair.Key))
				{
					throw new ArgumentException($"The key '{pair.Key}' occurs more than once.", nameof(source));
				}
				// Checking values keeps the reverse map one-to-one; for example, (1,a) followed by
				// (2,a) fails with a message naming both 1 and 2.
				if (left.ContainsKey(pair.Value))
				{
					throw new ArgumentException($"The value '{pair.Value}' is mapped from both '{left[pair.Value]}' and '{pair.Key}'.", nameof(source));
				}
				right.Add(pair.Key, pair.Value);
				left.Add(pair.Value, pair.Key);
			}
			return new Bijection<A, B>(right.ToImmutable(), left.ToImmutable());
		}

		private sealed class Bijection<A, B> : IImmutableBijection<A, B>
		{
			private readonly ImmutableDictionary<A, B> _Right;
			private readonly ImmutableDictionary<B, A> _Left;

			public Bijection(ImmutableDictionary<A, B> right, ImmutableDictionary<B, A> left)
			{
				_Right = right;
				_Left = left;
			}

			public IImmutableBijection<B, A> Mirror()
			{
				// The mirror's forward map is this one's reverse map, and the reverse is the
				// forward.
				return new Bijection<B, A>(_Left, _Right);
			}

			public IMaybe<B> MaybeRight(A left)
			{
				return _Right.TryGetValue(left, out var right) ? Maybe.Just(right) : Maybe.Nothing<B>();
			}
		}
	}
}
