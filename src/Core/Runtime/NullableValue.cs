/*
 * Nullable wrappers for lambda values, each holding a stack action for the value and one for a
 * boolean nil flag. LambdaNullable.Read continues on the flag and returns the fallback action when
 * it is true, otherwise it hands the value action to the callback; ReadValue also runs that action
 * first. NullableValue builds instances: Nil pairs a failing value with a true flag, and Just
 * pairs a value with a false flag. Stringify prints the value's text, or "nil" when the flag is
 * set.
 */
using System;
using TreeLanguage.Core.Runtime;
using TreeLanguage.Core.TypeChecking;
using TreeLanguage.Utils;
using static TreeLanguage.Utils.StackMonad;

namespace TreeLanguage.Core.Runtime
{
	public static class LambdaNullable
	{
		public static IStackAction<T> Read<S, T>(this ILambdaNullable<S> nullable,
			Func<IStackAction<S>, IStackAction<T>> func, IStackAction<T> b)
			where S : ILambdaValue
		{
			// The value action reaches func only when the flag is false, so Nil's failing value is
			// never run through Read.
			return StackMonad.Continue(nullable.IsNil, isNil =>
				isNil.Value ? b : func(nullable.Value));
		}

		public static IStackAction<T> ReadValue<S, T>(this ILambdaNullable<S> nullable,
			Func<S, IStackAction<T>> func, IStackAction<T> b)
			where S : ILambdaValue
		{
			// Runs the value action and feeds its result to func; when nil, the fallback b is
			// returned unchanged.
			return Read(nullable, thunk =>
				StackMonad.Continue(thunk, func), b);
		}
	}

	public class NullableValue<T> : ILambdaNullable<T>
		where T : ILambdaValue
	{
		/// <summary>
		/// One instance per type argument; its value action fails with an exception and its flag
		/// completes as true, so readers take the fallback.
		/// </summary>
		public static readonly NullableValue<T> Nil =
			new NullableValue<T>(Fail<T>(new System.Exception("Nullable has no value")), LambdaStackMonad.Complete(true));

		private readonly IStackAction<T> _Value;
		private readonly IStackAction<ILiteralValue<bool>> _IsNil;

		public IStackAction<T> Value => this._Value;
		public IStackAction<ILiteralValue<bool>> IsNil => this._IsNil;

		public NullableValue(IStackAction<T> value, IStackAction<ILiteralValue<bool>> isNil)
		{
			this._Value = value;
			this._IsNil = isNil;
		}

		public IStackAction<ILiteralValue<string>> Stringify(StringifyOptions options)
		{
			// The cast relies on T being a reference type that implements ILambdaValue, so the
			// generic value can be read as ILambdaValue.
			return NullableValue.Stringify((ILambdaNullable<ILambdaValue>)this, options);
		}
	}

	public static class NullableValue
	{
		public static ILambdaNullable<T> Nil<T>()
			where T : ILambdaValue
		{
			return NullableValue<T>.Nil;
		}

		public static ILambdaNullable<ILambdaValue> Nil()
		{
			return NullableValue<ILambdaValue>.Nil;
		}

		public static ILambdaNullable<T> Create<T>(IStackAction<T> value, IStackAction<ILiteralValue<bool>> isNil)
			where T : ILambdaValue
		{
			return new NullableValue<T>(value, isNil);
		}

		public static ILambdaNullable<ILambdaValue> Create(IStackAction<ILambdaValue> value, IStackAction<ILiteralValue<bool>> isNil)
		{
			return new NullableValue<ILambdaValue>(value, isNil);
		}

		public static ILambdaNullable<T> Just<T>(IStackAction<T> thunk)
			where T : ILambdaValue
		{
			// Marks the value as present by completing the flag with false.
			return Create(thunk, StackMonad.Complete<ILiteralValue<bool>>(BooleanValue.Create(false)));
		}

		public static ILambdaNullable<T> Just<T>(T value)
			where T : ILambdaValue
		{
			return Just(StackMonad.Complete(value));
		}

		public static IStackAction<T> Read<S, T>(ILambdaNullable<S> nullable,
			Func<IStackAction<S>, IStackAction<T>> func, IStackAction<T> b)
			where S : ILambdaValue
		{
			return nullable.Read(func, b);
		}

		/// <summary>
		/// Applies the lambda function to the value action when present; otherwise returns b.
		/// </summary>
		public static IStackAction<ILambdaValue> Read(ILambdaNullable<ILambdaValue> nullable, ILambdaFunction func, IStackAction<ILambdaValue> b)
		{
			return Read(nullable, valueThunk =>
				LambdaFunctionHelpers.ApplyTo(func, valueThunk),
				b);
		}

		public static IStackAction<ILiteralValue<string>> Stringify(ILambdaNullable<ILambdaValue> nullable, StringifyOptions options)
		{
			// Present values use their own stringification; nil values print as "nil".
			return Read(nullable,
				val => LambdaValue.Stringify(val, options),
				StackMonad.Complete(new StringValue("nil") as ILiteralValue<string>));
		}
	}
}
