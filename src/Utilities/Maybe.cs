/*
 * Models an optional value as one of two private cases, a holder of a value or a shared empty
 * instance per type, and both answer HasValue, Value and Match. Static helpers create maybes from
 * values, tests, casts and sequences, chain them, and read them back with Read, TryGetValue or
 * enumeration. An empty maybe passes through Select, And, If and Switch without calling their
 * delegates, while Or calls its delegate only when the maybe is empty.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
	public interface IMaybe<out T> : IUnion<T, Void>
	{
		T Value { get; }
	}

	public static class Maybe
	{
		/// <summary>
		/// Holds any value, including null, so Just(null) has a value.
		/// </summary>
		private sealed class Some<T> : IMaybe<T>, IUnionCases<T, Void>
		{
			private readonly T _Value;

			public Some(T value)
			{
				_Value = value;
			}

			public bool HasValue => true;

			public T Value => _Value;

			public R Match<R>(Func<T, R> onValue, Func<Void, R> onNothing) => onValue(_Value);
		}

		private sealed class None<T> : IMaybe<T>, IUnionCases<T, Void>
		{
			public static readonly None<T> Instance = new None<T>();

			public bool HasValue => false;

			/// <summary>
			/// Reading Value of an empty maybe throws. Read or TryGetValue avoid that.
			/// </summary>
			public T Value => throw new InvalidOperationException("The maybe has no value.");

			public R Match<R>(Func<T, R> onValue, Func<Void, R> onNothing) => onNothing(Void.Instance);
		}

		public static IMaybe<T> Just<T>(this T value) => new Some<T>(value);

		public static IMaybe<T> Nothing<T>() => None<T>.Instance;

		public static IMaybe<Void> Nothing() => None<Void>.Instance;

		public static IMaybe<T> WhenNotNull<T>(this T value) where T : class
			=> value is null ? Nothing<T>() : Just(value);

		/// <summary>
		/// A null value never matches the type pattern, so it gives Nothing.
		/// </summary>
		public static IMaybe<T> WhenAs<T>(this object value) => value is T t ? Just(t) : Nothing<T>();

		public static IMaybe<Void> WhenTrue(this bool condition) => condition ? Just(Void.Instance) : Nothing();

		public static IMaybe<T> When<T>(this T value, Func<T, bool> predicate)
			=> predicate(value) ? Just(value) : Nothing<T>();

		public static IMaybe<T> WhenFirst<T>(this IEnumerable<T> source)
		{
			// Returns on the first item, so the source is enumerated no further. A null first item
			// still gives Just(null).
			foreach (var item in source)
				return Just(item);
			return Nothing<T>();
		}

		// The first element that has a value; the rest are not evaluated.
		public static IMaybe<T> IfFirst<T>(this IEnumerable<IMaybe<T>> source)
		{
			foreach (var item in source)
			{
				if (item.HasValue)
					return item;
			}
			return Nothing<T>();
		}

		// Unfolds first, next(first), next(next(first)), ... until a Nothing.
		public static ILinkedList<T> LinkedList<T>(IMaybe<T> first, Func<T, IMaybe<T>> next)
		{
			var items = new List<T>();
			// next is called after each item, including the last one, whose Nothing result stops
			// the loop. With first Just(1) and next giving x + 1 while that is below 4, the list
			// is 1, 2, 3.
			for (var current = first; current.HasValue; current = next(current.Value))
				items.Add(current.Value);
			return Utilities.LinkedList.FromEnumerable(items);
		}

		public static IMaybe<R> Select<T, R>(this IMaybe<T> maybe, Func<T, R> f)
			=> maybe.HasValue ? Just(f(maybe.Value)) : Nothing<R>();

		/// <summary>
		/// The value itself is ignored; f runs only when there is a value.
		/// </summary>
		public static IMaybe<R> Select<T, R>(this IMaybe<T> maybe, Func<R> f)
			=> maybe.HasValue ? Just(f()) : Nothing<R>();

		public static IMaybe<R> Select<T, R>(this IMaybe<T> maybe, R value)
			=> maybe.HasValue ? Just(value) : Nothing<R>();

		public static IMaybe<R> And<T, R>(this IMaybe<T> maybe, Func<T, IMaybe<R>> f)
			=> maybe.HasValue ? f(maybe.Value) : Nothing<R>();

		public static IMaybe<R> And<T, R>(this IMaybe<T> maybe, Func<IMaybe<R>> f)
			=> maybe.HasValue ? f() : Nothing<R>();

		public static IMaybe<T> Or<T>(this IMaybe<T> maybe, Func<IMaybe<T>> other)
			=> maybe.HasValue ? maybe : other();

		public static IMaybe<T> If<T>(this IMaybe<T> maybe, Func<T, bool> predicate)
			=> maybe.HasValue && predicate(maybe.Value) ? maybe : Nothing<T>();

		/// <summary>
		/// Unlike Cast below, a value of another type gives Nothing instead of throwing
		/// InvalidCastException.
		/// </summary>
		public static IMaybe<R> IfAs<R>(this IMaybe<object> maybe)
			=> maybe.HasValue && maybe.Value is R r ? Just(r) : Nothing<R>();

		public static IMaybe<R> Cast<R>(this IMaybe<object> maybe)
			=> maybe.HasValue ? Just((R)maybe.Value) : Nothing<R>();

		public static void Do<T>(this IMaybe<T> maybe, Action<T> action)
		{
			if (maybe.HasValue)
				action(maybe.Value);
		}

		public static R Read<T, R>(this IMaybe<T> maybe, Func<T, R> onValue, Func<R> onNothing)
			=> maybe.HasValue ? onValue(maybe.Value) : onNothing();

		public static R Read<T, R>(this IMaybe<T> maybe, Func<T, R> onValue, R onNothing)
			=> maybe.HasValue ? onValue(maybe.Value) : onNothing;

		public static bool TryGetValue<T>(this IMaybe<T> maybe, out T value)
		{
			// Does not throw when the maybe is empty: value becomes default(T) and false is
			// returned.
			value = maybe.HasValue ? maybe.Value : default(T);
			return maybe.HasValue;
		}

		public static IEnumerable<T> AsEnumerable<T>(this IMaybe<T> maybe)
		{
			if (maybe.HasValue)
				yield return maybe.Value;
		}

		public static IEnumerable<T> Purge<T>(this IEnumerable<IMaybe<T>> source)
		{
			foreach (var item in source)
			{
				if (item.HasValue)
					yield return item.Value;
			}
		}

		// Just(all the values) only if every element has one.
		public static IMaybe<ICountable<T>> Sequence<T>(this IEnumerable<IMaybe<T>> source)
		{
			var values = new List<T>();
			foreach (var item in source)
			{
				if (!item.HasValue)
					return Nothing<ICountable<T>>();
				values.Add(item.Value);
			}
			return Just(values.ToCountable());
		}

		// The first case that gives a value; later cases are not tried.
		public static IMaybe<R> Switch<T, R>(this IMaybe<T> maybe, params Func<T, IMaybe<R>>[] cases)
		{
			if (maybe.HasValue)
			{
				// With no cases, or with an empty maybe, the result is Nothing.
				foreach (var @case in cases)
				{
					var result = @case(maybe.Value);
					if (result.HasValue)
						return result;
				}
			}
			return Nothing<R>();
		}

		public static IMaybe<R> Switch<R>(this IMaybe<object> maybe, params Func<object, IMaybe<R>>[] cases)
			=> maybe.Switch<object, R>(cases);

		/// <summary>
		/// The exception of a failure is discarded.
		/// </summary>
		public static IMaybe<T> ToMaybe<T>(this IErrorMonad<T> errorMonad)
			=> errorMonad.HasValue ? Just(errorMonad.Value) : Nothing<T>();
	}
}
