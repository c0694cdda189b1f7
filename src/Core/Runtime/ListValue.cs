/*
 * Builds and converts lambda list values. Empty, Cons and Unit make linked lists, and Cons takes
 * either a ready tail or a delegate for a deferred one. The reading helpers check IsNil first and
 * then use First and Second: ReadList waits for head and tail results, while ReadListLazy passes
 * them on as pending actions. The remaining methods wrap plain linked lists, countables and
 * enumerables as lambda lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TreeLanguage.Utils;
using Utilities;
using System.Linq;

namespace TreeLanguage.Core.Runtime
{
    public static class ListValue
	{
		public static ILambdaLinkedList<T> Empty<T>()
			where T : ILambdaValue
		{
			return LambdaEmptyLinkedList<T>.Instance;
		}

		public static ILambdaLinkedList<T> Cons<T>(T head, ILambdaLinkedList<T> tail)
			where T : ILambdaValue
		{
			// The tail already exists, so it is wrapped eagerly.
			return new LambdaConsLinkedList<T>(head, Utilities.Value.Eager(tail));
		}

		public static ILambdaLinkedList<T> Cons<T>(T head, Func<ILambdaLinkedList<T>> tail)
			where T : ILambdaValue
		{
			// The delegate is wrapped with Value.Lazy instead of being called here, so building
			// the tail waits until Tail is read.
			return new LambdaConsLinkedList<T>(head, Utilities.Value.Lazy(tail));
		}

		public static ILambdaLinkedList<T> Unit<T>(T value)
			where T : ILambdaValue
		{
			return Cons(value, Empty<T>());
		}

		public static IStackAction<ILiteralValue<string>> StringifyValues(IEnumerable<ILiteralValue<string>> values)
		{
			// Joins the strings with spaces inside brackets: "a" and "b" give "[a b]", and no
			// values give "[]".
			return StackMonad.Complete(new StringValue(
				"[" + string.Join(" ", values.Select(val => val.Value)) + "]"));
		}

		#region Conversion methods

		public static IStackAction<T> ReadList<S, T>(this IListValue<S> list,
			Func<S, IListValue<S>, IStackAction<T>> reader, IStackAction<T> ifNil)
			where S : ILambdaValue
		{
			// Runs IsNil, then First, then Second, and only then calls reader; an empty list
			// yields ifNil.
			return StackMonad.Continue(list.IsNil, isNil =>
				!isNil.Value
					? StackMonad.Continue(list.First, head =>
						StackMonad.Continue(list.Second, tail => reader(head, tail)))
					: ifNil);
		}

		public static IStackAction<IListValue<T>> ListSelectThunks<S, T>(this IListValue<S> list,
			Func<S, IStackAction<T>> selector)
			where S : ILambdaValue
			where T : ILambdaValue
		{
			// Maps each cons cell to a ConsList holding the selector's action and the action for
			// the rest; the recursive call only builds that action and does not run it.
			return list.ReadList<S, IListValue<T>>((h, t) =>
				StackMonad.Complete(new ConsList<T>(
					selector(h),
					t.ListSelectThunks(selector))),
				StackMonad.Complete(NilList<T>.Instance));
		}

		public static IStackAction<IListValue<T>> ListSelect<S, T>(this IListValue<S> list, Func<S, T> selector)
			where S : ILambdaValue
			where T : ILambdaValue
		{
			return list.ListSelectThunks(v => StackMonad.Complete(selector.Invoke(v)));
		}

		public static IStackAction<ILinkedList<IStackAction<T>>> ToThunks<T>(this IListValue<T> list)
			where T : ILambdaValue
		{
			// Collects each element's head action into a linked list without running any head, but
			// walks every tail to reach the end.
			return list.ReadListLazy<T, ILinkedList<IStackAction<T>>>(
				(headThunk, tailThunk) =>
				{
					return
						from tailList in StackMonad.Continue<IListValue<T>, ILinkedList<IStackAction<T>>>(
							tailThunk, tail => tail.ToThunks<T>())

						select LinkedList.Cons(headThunk, tailList);
				},
				StackMonad.Complete(LinkedList.Empty<IStackAction<T>>()));
		}

		public static IStackAction<ILinkedList<T>> ToThunks<S, T>(this IListValue<S> list,
			Func<IStackAction<S>, IStackAction<T>> headSelector)
			where S : ILambdaValue
		{
			// Per the query order, the rest of the list is converted before this element's
			// headSelector runs, so for [a,b] b's selector runs before a's while the result keeps
			// the order [a,b].
			return list.ReadListLazy<S, ILinkedList<T>>(
				(headThunk, tailThunk) =>
				{
					return
						from tailList in StackMonad.Continue<IListValue<S>, ILinkedList<T>>(
							tailThunk, tail => tail.ToThunks(headSelector))

						from head in headSelector(headThunk)

						select LinkedList.Cons(head, tailList);
					
				},
				StackMonad.Complete(LinkedList.Empty<T>()));
		}


		public static IStackAction<T> ReadListLazy<S, T>(
			this IListValue<S> list,
			Func<IStackAction<S>, IStackAction<IListValue<S>>, IStackAction<T>> reader,
			IStackAction<T> ifNil)
			where S : ILambdaValue
		{
			// First and Second are passed to reader as unrun actions, so reader decides whether
			// each is evaluated.
			return

				from isNil in list.IsNil

				from val in (!isNil.Value
					? reader(list.First, list.Second)
						: ifNil)
				select val;
		}

		/// <summary>
		/// These helpers convert the list first and pass the result on to func.
		/// </summary>
		public static IStackAction<T> ContinueAsCountable<S, T>(this IListValue<S> list,
			Func<ICountable<S>, IStackAction<T>> func)
			where S : ILambdaValue
		{
			return
				StackMonad.Continue(list.ToCountable(), func);
		}

		public static IStackAction<T> ContinueAsLinkedList<S, T>(this IListValue<S> list,
			Func<ILinkedList<S>, IStackAction<T>> func)
			where S : ILambdaValue
		{
			return
				StackMonad.Continue(list.ToLinkedList(), func);
		}

		public static IStackAction<T> ContinueAsEnumerable<S, T>(this IListValue<S> list,
			Func<IEnumerable<S>, IStackAction<T>> func)
			where S : ILambdaValue
		{
			return
				StackMonad.Continue(list.ToEnumerable(), func);
		}

		public static ILambdaLinkedList<T> ToLambdaLinkedList<T>(this ILinkedList<T> list)
			where T : ILambdaValue
		{
			// Converting the tail is deferred through a delegate, so a long or endless source is
			// not walked up front.
			if (!list.IsEmpty)
			{
				return ListValue.Cons(list.Head, () => list.Tail.ToLambdaLinkedList());
			}
			else
			{
				return ListValue.Empty<T>();
			}
		}

		public static ILambdaCountable<T> ToCountableLambda<T>(this ICountable<T> countable)
			where T : ILambdaValue
		{
			return new LambdaCountable<T>(countable);
		}

		public static IListValue<T> ToLambda<T>(this ILinkedList<T> list)
			where T : ILambdaValue
		{
			// An input that WhenAs matches as IListValue<T> is returned as is; any other is
			// converted.
			return list.WhenAs<IListValue<T>>().Else(() => list.ToLambdaLinkedList());
		}

		public static IListValue<T> ToLambda<T>(this ICountable<T> countable)
			where T : ILambdaValue
		{
			return countable.WhenAs<IListValue<T>>().Else(() => countable.ToCountableLambda());
		}

		public static IListValue<T> ToLambda<T>(this IEnumerable<T> enumerable)
			where T : ILambdaValue
		{
			// With no IListValue check, an enumerable always goes through AsCountable into a new
			// LambdaCountable.
			return

				enumerable.AsCountable().ToCountableLambda();
		}

		#endregion
	}
}
