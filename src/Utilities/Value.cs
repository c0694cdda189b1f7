using System;

namespace Utilities
{
	public interface IValue<out T>
	{
		T Value { get; }
	}

	public static class Value
	{
		public static IValue<T> Eager<T>(T value)
		{
			return new EagerValue<T>(value);
		}

		/// <summary>
		/// getValue runs once, on the first read of Value; the result is kept for later reads.
		/// </summary>
		public static IValue<T> Lazy<T>(Func<T> getValue)
		{
			return new LazyValue<T>(getValue);
		}

		private sealed class EagerValue<T> : IValue<T>
		{
			public T Value { get; }

			public EagerValue(T value)
			{
				Value = value;
			}
		}

		private sealed class LazyValue<T> : IValue<T>
		{
			private readonly System.Lazy<T> _Value;

			public T Value => _Value.Value;

			public LazyValue(Func<T> getValue)
			{
				_Value = new System.Lazy<T>(getValue ?? throw new ArgumentNullException(nameof(getValue)));
			}
		}
	}
}
