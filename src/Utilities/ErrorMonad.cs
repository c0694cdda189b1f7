/*
 * Represents a result that is either a value or an exception, using two private classes that
 * answer HasValue, Value, Error and Match according to their case. Results are made with Unit,
 * Error, VoidValue or Try and chained with Bind, Select and Or, where a failure passes its
 * exception along unchanged. Reading Value, Assert or ResultOrThrow on a failure rethrows that
 * exception with its original stack trace.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Utilities
{
	public interface IErrorMonad : IUnion
	{
		Exception Error { get; }
	}

	public interface IErrorMonad<out T> : IErrorMonad, IUnion<T, Exception>
	{
		T Value { get; }
	}

	public static class ErrorMonad
	{
		private sealed class Success<T> : IErrorMonad<T>, IUnionCases<T, Exception>
		{
			private readonly T _Value;

			public Success(T value)
			{
				_Value = value;
			}

			public bool HasValue => true;

			public T Value => _Value;

			public Exception Error => throw new InvalidOperationException("The result has no error.");

			public R Match<R>(Func<T, R> onValue, Func<Exception, R> onError) => onValue(_Value);
		}

		private sealed class Failure<T> : IErrorMonad<T>, IUnionCases<T, Exception>
		{
			private readonly Exception _Error;

			public Failure(Exception error)
			{
				// A failure must carry an exception, because Value, Assert and ResultOrThrow
				// rethrow it.
				_Error = error ?? throw new ArgumentNullException(nameof(error));
			}

			public bool HasValue => false;

			public T Value => throw Rethrow(_Error);

			public Exception Error => _Error;

			public R Match<R>(Func<T, R> onValue, Func<Exception, R> onError) => onError(_Error);
		}

		// Throws the carried exception itself, keeping its original stack trace.
		private static Exception Rethrow(Exception error)
		{
			ExceptionDispatchInfo.Capture(error).Throw();
			// This line is never reached, since Throw always throws. The return type lets callers
			// write throw Rethrow(error) where an expression is needed.
			return error;
		}

		public static IErrorMonad<T> Unit<T>(T value) => new Success<T>(value);

		public static IErrorMonad<T> Error<T>(Exception error) => new Failure<T>(error);

		public static IErrorMonad<Void> Error(Exception error) => new Failure<Void>(error);

		public static IErrorMonad<Void> VoidValue() => new Success<Void>(Void.Instance);

		public static IErrorMonad<T> Try<T>(Func<T> f)
		{
			try
			{
				return Unit(f());
			}
			catch (Exception error)
			{
				return Error<T>(error);
			}
		}

		/// <summary>
		/// An existing error monad is returned as it is. Any other union is converted through
		/// Leave, with its value side becoming Unit and its exception side becoming Error.
		/// </summary>
		public static IErrorMonad<T> ToError<T>(IUnion<T, Exception> union)
			=> union as IErrorMonad<T> ?? union.Leave(Unit, Error<T>);

		public static void Assert(this IErrorMonad errorMonad)
		{
			if (!errorMonad.HasValue)
				throw Rethrow(errorMonad.Error);
		}

		/// <summary>
		/// f runs only on success. A failure is wrapped again with the same exception under the new
		/// type R.
		/// </summary>
		public static IErrorMonad<R> Bind<T, R>(this IErrorMonad<T> errorMonad, Func<T, IErrorMonad<R>> f)
			=> errorMonad.HasValue ? f(errorMonad.Value) : Error<R>(errorMonad.Error);

		public static IErrorMonad<R> Select<T, R>(this IErrorMonad<T> errorMonad, Func<T, R> f)
			=> errorMonad.HasValue ? Unit(f(errorMonad.Value)) : Error<R>(errorMonad.Error);

		public static T ResultOrThrow<T>(this IErrorMonad<T> errorMonad)
			=> errorMonad.HasValue ? errorMonad.Value : throw Rethrow(errorMonad.Error);

		/// <summary>
		/// Does not throw on failure: value is set to default(T), for example 0 for int, and false
		/// is returned.
		/// </summary>
		public static bool TryGetValue<T>(this IErrorMonad<T> errorMonad, out T value)
		{
			value = errorMonad.HasValue ? errorMonad.Value : default(T);
			return errorMonad.HasValue;
		}

		public static IErrorMonad<T> Or<T>(this IErrorMonad<T> errorMonad, Func<Exception, IErrorMonad<T>> other)
			=> errorMonad.HasValue ? errorMonad : other(errorMonad.Error);
	}
}
