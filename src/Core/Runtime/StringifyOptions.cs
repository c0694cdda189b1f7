/*
 * Holds stringify settings keyed by type, where each option is looked up by its type.
 */
using System.Collections.Generic;
using System.Linq;
using TreeLanguage.Utils;
using Utilities;

namespace TreeLanguage.Core.Runtime
{
	public class StringifyOptions
	{
		/// <summary>
		/// Marker option with no data; callers test for its presence with HasType.
		/// </summary>
		public class LiteralStringOption
		{
			public static readonly LiteralStringOption Instance = new LiteralStringOption();

			private LiteralStringOption() { }
		}

		/// <summary>
		/// Shared instance with no options; Add returns a new object instead of changing this one.
		/// </summary>
		public static readonly StringifyOptions Empty = new StringifyOptions(
			new Dictionary<System.Type, object>());

		private readonly Dictionary<System.Type, object> Options;

		public StringifyOptions(Dictionary<System.Type, object> options)
		{
			this.Options = options;
		}

		public bool HasType<T>()
		{
			return this.Options.ContainsKey(typeof(T));
		}

		public IMaybe<T> TryGetValue<T>()
		{
			return
				this.Options.TryGetValue(typeof(T)).Cast<T>();
		}

		/// <summary>
		/// The key is value.GetType(), not T, so Add&lt;object&gt;(x) for a string x is found by
		/// TryGetValue&lt;string&gt;, not TryGetValue&lt;object&gt;. An existing entry with that
		/// key is replaced.
		/// </summary>
		public StringifyOptions Add<T>(T value)
		{
			var newOptions = this.Options.ToDictionary();
			newOptions[value.GetType()] = value;
			return new StringifyOptions(newOptions);
		}

		/// <summary>
		/// Built with LINQ ToDictionary, so two items of the same runtime type throw
		/// ArgumentException, unlike Add, which overwrites.
		/// </summary>
		public static StringifyOptions Create(params object[] items)
		{
			return new StringifyOptions(items.ToDictionary(
				item => item.GetType(),
				item => item));
		}
	}
}
