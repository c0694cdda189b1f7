/*
 * Supplies an ITypeEnvironment with nothing in it: no global items, classes, type names or
 * implementations, the Empty extra info, and constraint errors not ignored. Each collection is an
 * immutable empty instance created once per environment and returned as is by its property, so
 * callers cannot add entries through this object.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.LambdaEnvironment;

namespace TreeLanguage.Core
{
	/// <summary>
	/// An environment that is empty.
	/// </summary>
	sealed class EmptyEnvironment : ITypeEnvironment
	{
		private readonly IExtraInfo _ExtraInfo = LambdaEnvironment.ExtraInfo.Empty;
		private readonly ImmutableDictionary<string, GlobalItem> _GlobalItems = ImmutableDictionary.Create<string, GlobalItem>();
		private readonly ImmutableDictionary<string, GlobalClass> _Classes = ImmutableDictionary.Create<string, GlobalClass>();
		private readonly ImmutableHashSet<string> _TypeNames = ImmutableHashSet.Create<string>();
		private readonly Implementations _Implementations = Implementations.Empty;

		internal EmptyEnvironment() { }

		public bool IgnoreConstraintErrors { get { return false; } }

		public IExtraInfo ExtraInfo { get { return _ExtraInfo; } }

		public ImmutableDictionary<string, GlobalItem> GlobalItems { get { return _GlobalItems; } }

		public ImmutableDictionary<string, GlobalClass> Classes { get { return _Classes; } }

		public ImmutableHashSet<string> TypeNames { get { return _TypeNames; } }

		public Implementations Implementations { get { return _Implementations; } }
	}
}
