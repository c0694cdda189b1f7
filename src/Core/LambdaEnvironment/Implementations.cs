/*
 * Keeps the class implementations of an environment as an immutable map from type version to class
 * name to Implementation. Implement returns a new Implementations rather than changing the current
 * one.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core.LambdaEnvironment
{
	public class Implementation
	{
		public readonly ConstrainedTypeVersion ConstrainedType;
		public readonly IImmutableDictionary<string, AssignmentInfo> Assignments;

		public Implementation(ConstrainedTypeVersion type, IImmutableDictionary<string, AssignmentInfo> assignments)
		{
			ConstrainedType = type;
			Assignments = assignments;
		}
	}

	public class Implementations
	{
		public static readonly Implementations Empty = new Implementations(ImmutableDictionary<TypeVersion, IImmutableDictionary<string, Implementation>>.Empty);

		public readonly IImmutableDictionary<TypeVersion, IImmutableDictionary<string, Implementation>> Dictionary;

		public Implementations(IImmutableDictionary<TypeVersion, IImmutableDictionary<string, Implementation>> implementations)
		{
			Dictionary = implementations;
		}

		/// <summary>
		/// Fails with a TypeCheckingException when the version already implements the class.
		/// Otherwise it adds the class to that version's map, starting from an empty map if the
		/// version has none, and stores the result with SetItem.
		/// </summary>
		public IErrorMonad<Implementations> Implement(TypeVersion version, string typeClass, Implementation implementation)
		{
			var typeImplements = GetImplementations(version);
			if (typeImplements.ContainsKey(typeClass))
				return ErrorMonad.Error<Implementations>(new TypeCheckingException($"Type '{version}' already implements '{typeClass}'."));

			return ErrorMonad.Unit(new Implementations(
				Dictionary.SetItem(version, typeImplements.Add(typeClass, implementation))
			));
		}

		/// <summary>
		/// A version with no implementations yields an empty map instead of null, so callers can
		/// call ContainsKey directly.
		/// </summary>
		public IImmutableDictionary<string, Implementation> GetImplementations(TypeVersion typeVersion)
		{
			return Dictionary.GetValueOrDefault(typeVersion, ImmutableDictionary<string, Implementation>.Empty);
		}
	}
}
