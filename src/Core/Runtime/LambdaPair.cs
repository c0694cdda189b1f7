/*
 * Pairs of lambda values in two forms: PairValue stores one stack action per side, and ValuedPair
 * stores results that are already computed. The Create overloads build a PairValue and wrap any
 * plain value with Complete, so stored sides are always actions. Read hands both actions to a
 * callback untouched. ReadValues continues on the first action and then the second, passing both
 * results on, and ToValuePair uses that to turn an action pair into a ValuedPair.
 */
using System;
using System.Linq;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using static TreeLanguage.Utils.StackMonad;

namespace TreeLanguage.Core.Runtime
{
	/// <summary>
	/// Unlike PairValue, each side here is a finished value rather than a stack action.
	/// </summary>
	public class ValuedPair<TFirst, TSecond> : ILambdaValue
		where TFirst : ILambdaValue
		where TSecond : ILambdaValue
	{
		public readonly TFirst First;
		public readonly TSecond Second;

		public ValuedPair(TFirst first, TSecond second)
		{
			this.First = first;
			this.Second = second;
		}

		/// <summary>
		/// Delegates to the general LambdaValue.Stringify on the whole pair, not to
		/// LambdaPair.Stringify.
		/// </summary>
		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			return LambdaValue.Stringify(this, options);
		}
	}

	public static class LambdaPair
	{
		/// <summary>
		/// The callback gets the two actions as they are, so it decides whether either side runs
		/// and in what order.
		/// </summary>
		public static IStackAction<TResult> Read<TFirst, TSecond, TResult>(this ILambdaPair<TFirst, TSecond> pair,
			Func<IStackAction<TFirst>, IStackAction<TSecond>, IStackAction<TResult>> func)
			where TFirst : ILambdaValue
			where TSecond : ILambdaValue
		{
			return func(pair.First, pair.Second);
		}

		public static IStackAction<TResult> ReadValues<TFst, TSnd, TResult>(this ILambdaPair<TFst, TSnd> pair,
			Func<TFst, TSnd, IStackAction<TResult>> func)
			where TFst : ILambdaValue
			where TSnd : ILambdaValue
		{
			// The first action is continued before the second, and func runs only with both
			// results in hand.
			return Read(pair, (fstThunk, sndThunk) =>
				StackMonad.Continue(fstThunk, fst =>
					StackMonad.Continue(sndThunk, snd =>
						func(fst, snd))));
		}

		/// <summary>
		/// Applies the lambda function to the two sides as two arguments, passing the actions, not
		/// their results.
		/// </summary>
		public static IStackAction<ILambdaValue> Read(this ILambdaPair<ILambdaValue, ILambdaValue> pair,
			ILambdaFunction function)
		{
			return Read(pair, (fst, snd) =>
				LambdaFunctionHelpers.ApplyTo(function, fst, snd));
		}

		/// <summary>
		/// Runs both sides in order through ReadValues and wraps the results in a ValuedPair inside
		/// a completed action.
		/// </summary>
		public static IStackAction<ValuedPair<TFirst, TSecond>> ToValuePair<TFirst, TSecond>(this ILambdaPair<TFirst, TSecond> pair)
			where TFirst : ILambdaValue
			where TSecond : ILambdaValue
		{
			return ReadValues(pair, (fst, snd) =>
				Complete(new ValuedPair<TFirst, TSecond>(fst, snd)));
		}

		public static IStackAction<ILiteralValue<string>> Stringify(ILambdaPair<ILambdaValue, ILambdaValue> pair, StringifyOptions options)
		{
			// Stringifies the first side, then the second, and interpolates both results into the
			// form "(first, second)".
			return StackMonad.Continue(LambdaValue.Stringify(pair.First, options), first =>
				StackMonad.Continue(LambdaValue.Stringify(pair.Second, options), second =>
					Complete(new StringValue($"({first}, {second})"))));
		}

		/// <summary>
		/// Each side may be given as an action or a plain value; plain values are wrapped with
		/// Complete so PairValue always holds actions.
		/// </summary>
		public static ILambdaPair<TFirst, TSecond> Create<TFirst, TSecond>(
			IStackAction<TFirst> first, IStackAction<TSecond> second)
			where TFirst : ILambdaValue
			where TSecond : ILambdaValue
		{
			return new PairValue<TFirst, TSecond>(first, second);
		}

		public static ILambdaPair<TFirst, TSecond> Create<TFirst, TSecond>(
			TFirst first, TSecond second)
			where TFirst : ILambdaValue
			where TSecond : ILambdaValue
		{
			return new PairValue<TFirst, TSecond>(first, second);
		}

		public static ILambdaPair<TFirst, TSecond> Create<TFirst, TSecond>(
			TFirst first, IStackAction<TSecond> second)
			where TFirst : ILambdaValue
			where TSecond : ILambdaValue
		{
			return new PairValue<TFirst, TSecond>(Complete(first), second);
		}

		public static ILambdaPair<TFirst, TSecond> Create<TFirst, TSecond>(
			IStackAction<TFirst> first, TSecond second)
			where TFirst : ILambdaValue
			where TSecond : ILambdaValue
		{
			return new PairValue<TFirst, TSecond>(first, Complete(second));
		}
	}

	public class PairValue<TFirst, TSecond> : ILambdaPair<TFirst, TSecond>
		where TFirst : ILambdaValue
		where TSecond : ILambdaValue
	{
		private readonly IStackAction<TFirst> _First;
		private readonly IStackAction<TSecond> _Second;

		public IStackAction<TFirst> First => this._First;
		public IStackAction<TSecond> Second => this._Second;

		public PairValue(IStackAction<TFirst> first, IStackAction<TSecond> second)
		{
			this._First = first;
			this._Second = second;
		}

		/// <summary>
		/// Wrapping both plain values with Complete makes this pair read the same as one built from
		/// actions.
		/// </summary>
		public PairValue(TFirst first, TSecond second)
			: this(Complete(first), Complete(second))
		{

		}

		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			// The cast lets the typed pair be printed through the untyped pair helper.
			return LambdaPair.Stringify((ILambdaPair<ILambdaValue, ILambdaValue>)this, options);
		}
	}
}
