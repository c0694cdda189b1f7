/*
 * Builds a two-case union that holds either an A value or a B error: Unit and Error create it, and
 * Leave reads it by dispatching to the internal IUnionCases.Match. Do, Select, Select2, the Else
 * family and Complement are all written on top of Leave. So any IUnion that does not also
 * implement IUnionCases makes every one of them throw NotSupportedException. Void exists so that
 * Do can return something from the functions it hands to Leave.
 */
using System;

namespace Utilities
{
	public interface IUnion
	{
		bool HasValue { get; }
	}

	public interface IUnion<out A, out B> : IUnion
	{
	}

	/// <summary>
	/// A single shared instance behind a private constructor. It is used as the return value of the
	/// functions Do passes to Leave, because a Func must return something.
	/// </summary>
	public sealed class Void
	{
		public static readonly Void Instance = new Void();

		private Void()
		{
		}
	}

	// Implemented by every union of this library (maybes and error monads included), so the
	// Union extension methods can read either case through a covariant view.
	internal interface IUnionCases<out A, out B> : IUnion<A, B>
	{
		R Match<R>(Func<A, R> onA, Func<B, R> onB);
	}

	public static class Union
	{
		private sealed class Case<A, B> : IUnionCases<A, B>
		{
			/// <summary>
			/// Unit sets this to true and leaves _Error at default(B). Error sets it to false and
			/// leaves _Value at default(A).
			/// </summary>
			private readonly bool _HasValue;
			private readonly A _Value;
			private readonly B _Error;

			public Case(bool hasValue, A value, B error)
			{
				_HasValue = hasValue;
				_Value = value;
				_Error = error;
			}

			public bool HasValue => _HasValue;

			/// <summary>
			/// Exactly one of the two functions runs, chosen by _HasValue.
			/// </summary>
			public R Match<R>(Func<A, R> onA, Func<B, R> onB) => _HasValue ? onA(_Value) : onB(_Error);
		}

		/// <summary>
		/// B cannot be inferred from the argument, so both type arguments are written out, as in
		/// 5.Unit&lt;int, string&gt;(), which gives case A holding 5.
		/// </summary>
		public static IUnion<A, B> Unit<A, B>(this A value) => new Case<A, B>(true, value, default(B));

		public static IUnion<A, B> Error<A, B>(this B value) => new Case<A, B>(false, default(A), value);

		public static R Leave<A, B, R>(this IUnion<A, B> union, Func<A, R> onA, Func<B, R> onB)
		{
			// IUnionCases is covariant in both parameters. A Case<string, B> seen as
			// IUnion<object, B> therefore still passes this test.
			if (union is IUnionCases<A, B> cases)
				return cases.Match(onA, onB);
			throw new NotSupportedException($"Unknown union implementation '{union.GetType()}'.");
		}

		public static void Do<A, B>(this IUnion<A, B> union, Action<A> onA, Action<B> onB)
			=> union.Leave(a => { onA(a); return Void.Instance; }, b => { onB(b); return Void.Instance; });

		/// <summary>
		/// Only case A is mapped. A B error is rebuilt unchanged as an Error of the new union type,
		/// and f never runs on it.
		/// </summary>
		public static IUnion<R, B> Select<A, B, R>(this IUnion<A, B> union, Func<A, R> f)
			=> union.Leave(a => Unit<R, B>(f(a)), Error<R, B>);

		/// <summary>
		/// Mirror of Select for the B side: f runs only on the error, and an A value is carried
		/// over as it is.
		/// </summary>
		public static IUnion<A, B2> Select2<A, B, B2>(this IUnion<A, B> union, Func<B, B2> f)
			=> union.Leave(Unit<A, B2>, b => Error<A, B2>(f(b)));

		public static A Else<A, B>(this IUnion<A, B> union, A value) => union.Leave(a => a, _ => value);

		public static A Else<A, B>(this IUnion<A, B> union, Func<A> getValue) => union.Leave(a => a, _ => getValue());

		/// <summary>
		/// The throw sits inside the lambda, so getException runs only for case B.
		/// </summary>
		public static A ElseThrow<A, B>(this IUnion<A, B> union, Func<Exception> getException)
			=> union.Leave(a => a, _ => throw getException());

		/// <summary>
		/// Case A may itself hold null, so a null result does not tell which case the union was in.
		/// </summary>
		public static A ElseNull<A, B>(this IUnion<A, B> union) where A : class => union.Leave(a => a, _ => null);

		// The B side as a maybe: Just(error) for case B, Nothing for case A.
		public static IMaybe<B> Complement<A, B>(this IUnion<A, B> union)
			=> union.Leave(_ => Maybe.Nothing<B>(), Maybe.Just);
	}
}
