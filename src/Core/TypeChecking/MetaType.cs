/*
 * Represents types for unification-based type checking as variables, named types or composites.
 * They are read through a Substitutions value via Val, and that value is threaded through each
 * step and returned. SafeIntersect unifies two types and appends (constraint, type) pairs to a
 * caller-owned list. WithConstraints creates that list, runs a unification, then resolves each
 * collected pair against the environment's implementations. Clone, Independize, InnerTypeVariables
 * and the string forms all dispatch on the same three kinds.
 */
using System;
using Utilities;
using System.Collections.Generic;
using System.Collections.Immutable;
using TreeLanguage.Core.LambdaEnvironment;
using System.Linq;

namespace TreeLanguage.Core.TypeChecking
{
	/// <summary>
	/// Maps each original variable to its clone, so a variable occurring several times in one type
	/// clones to a single fresh variable and the sharing is kept.
	/// </summary>
	public class CloneCache
	{
		public readonly Dictionary<TypeVariable, TypeVariable> TypeMap = new Dictionary<TypeVariable, TypeVariable>();
	}

	/// <summary>
	/// Compares by reference and hashes with the runtime identity hash, ignoring any overridden
	/// Equals or GetHashCode. The private constructor leaves Instance as the only object for each
	/// T.
	/// </summary>
	public class IdentityEqualityComparer<T> : IEqualityComparer<T> where T : class
	{
		IdentityEqualityComparer()
		{
		}

		public int GetHashCode(T value)
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value);
		}

		public bool Equals(T left, T right)
		{
			return object.ReferenceEquals(left, right);
		}

		public static readonly IdentityEqualityComparer<T> Instance = new IdentityEqualityComparer<T>();
	}

	public abstract class MetaType
	{
		/// <summary>
		/// Counter shared by every MetaType. Each new instance takes the current value and then
		/// increments it, so ids rise in creation order.
		/// </summary>
		public static int _UniqueId;
		public readonly int UniqueId = _UniqueId++;

		public abstract TypeKind TypeKind { get; }

		public abstract string AsString(Substitutions substitutions, Dictionary<TypeVariable, string> varNames, bool includeAttributes, bool includeMemberNames, HashSet<string> constraints);

		/// <summary>
		/// Resolves first, so a bound variable reports the variables of its value. Composites take
		/// the union over every member, including the head member.
		/// </summary>
		public IImmutableSet<TypeVariable> InnerTypeVariables(Substitutions substitutions)
		{
			var type = this.Val(substitutions);

			switch (type.TypeKind)
			{
				case TypeKind.Variable:
					return ImmutableHashSet.Create((TypeVariable)type);
				case TypeKind.Named:
					return ImmutableHashSet.Create<TypeVariable>();
				case TypeKind.Composite:
					return ImmutableHashSet.CreateRange(((CompositeType)type).Members.SelectMany(member => member.InnerTypeVariables(substitutions)));
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Expects an already resolved type. A variable always passes, since its constraint can be
		/// attached later. Named and composite types need an implementation for their type version,
		/// and every per-member constraint must pass recursively. When no type version can be
		/// formed, the result is false, whereas ResolveConstraint records or drops the constraint
		/// instead.
		/// </summary>
		static bool _CanResolveConstraint(Substitutions substitutions, ITypeEnvironment typeEnvironment, string constraint, MetaType typeValue)
		{
			switch (typeValue.TypeKind)
			{
				case TypeKind.Variable:
					return true;
				case TypeKind.Named:
				case TypeKind.Composite:
					return
						TypeVersion.FromType(substitutions, typeValue).And(typeVersion =>
						{
							Implementation implementation;
							if (!typeEnvironment.Implementations.GetImplementations(typeVersion).TryGetValue(constraint, out implementation))
								return Maybe.Nothing();

							return Maybe.WhenTrue(implementation.ConstrainedType.ConstraintPerType(substitutions, typeValue).All(tuple => CanResolveConstraint(substitutions, typeEnvironment, tuple.Item1, tuple.Item2)));
						}).HasValue;
				default:
					return false;
			}
		}

		/// <summary>
		/// Resolves before dispatching, because the private check switches on the kind of the value
		/// it receives.
		/// </summary>
		public static bool CanResolveConstraint(Substitutions substitutions, ITypeEnvironment typeEnvironment, string constraint, MetaType type)
		{
			return _CanResolveConstraint(substitutions, typeEnvironment, constraint, type.Val(substitutions));
		}

		/// <summary>
		/// Callers pass an already resolved type. A variable just records the constraint on itself.
		/// Otherwise a missing implementation is an error, and the implementation's per-member
		/// constraints are resolved in order, threading substitutions and stopping at the first
		/// error. When no type version exists, the Else branch drops the constraint if the
		/// environment ignores constraint errors, and otherwise stores it on the substitutions
		/// against the composite.
		/// </summary>
		public static IErrorMonad<Substitutions> ResolveConstraint(Substitutions substitutions, ITypeEnvironment typeEnvironment, string constraint, MetaType typeValue)
		{
			switch (typeValue.TypeKind)
			{
				case TypeKind.Variable:
					return ErrorMonad.Unit(((TypeVariable)typeValue).AddConstraint(substitutions, constraint));
				case TypeKind.Named:
				case TypeKind.Composite:

					return TypeVersion.FromType(substitutions, typeValue).Select(typeVersion =>
					{
						Implementation implementation;
						if (!typeEnvironment.Implementations.GetImplementations(typeVersion).TryGetValue(constraint, out implementation))
						{
							return ErrorMonad.Error<Substitutions>(new TypeCheckingException(string.Format("Type '{0}' does not implement '{1}'.", typeValue.ToString(substitutions), constraint)));
						}

						foreach (var tuple in implementation.ConstrainedType.ConstraintPerType(substitutions, typeValue))
						{
							var r = ResolveConstraint(substitutions, typeEnvironment, tuple.Item1, tuple.Item2.Val(substitutions));
							if (!r.HasValue)
								return r;

							substitutions = r.Value;
						}

						return ErrorMonad.Unit(substitutions);
					}).Else(() =>
					{
						//This composite can not be expaned any more.
						if (typeEnvironment.IgnoreConstraintErrors)
							return ErrorMonad.Unit(substitutions);
						else
							return ErrorMonad.Unit(substitutions.AddCompositeConstraint((CompositeType)typeValue, constraint));
					});
			}

			throw new InvalidOperationException(string.Format("Unexpected type kind '{0}'.", typeValue.TypeKind));
		}

		/// <summary>
		/// Adds bElement to aElement's set, creating the set on first use. The immutable set is
		/// replaced rather than changed, and adding a duplicate leaves it as it was.
		/// </summary>
		static void Connect(ICompositeOriginElement aElement, ICompositeOriginElement bElement, ExtraInfoBuilder extraInfo)
		{
			IImmutableSet<ICompositeOriginElement> set;
			if (extraInfo.Connections.TryGetValue(aElement, out set))
				extraInfo.Connections[aElement] = set.Add(bElement);
			else
				extraInfo.Connections[aElement] = ImmutableHashSet.Create(bElement);
		}

		/// <summary>
		/// Connects both directions, so the recorded relation is symmetric.
		/// </summary>
		static void JoinTypedGroups(ICompositeOriginElement aElement, ICompositeOriginElement bElement, ExtraInfoBuilder extraInfo)
		{
			Connect(aElement, bElement, extraInfo);
			Connect(bElement, aElement, extraInfo);
		}

		/// <summary>
		/// Both inputs must already be resolved through Val. The switch relies on TypeKind ordering
		/// Variable lowest and Composite highest. After the swap, a variable is always on the left
		/// when present, and a composite on the left means both sides are composites.
		/// </summary>
		static IErrorMonad<Substitutions> _SafeIntersect(Substitutions substitutions, MetaType left, MetaType right, ExtraInfoBuilder extraInfo, List<Tuple<string, MetaType>> constraints)
		{
			if (object.ReferenceEquals(left, right))
				return ErrorMonad.Unit(substitutions);

			if (left.TypeKind > right.TypeKind)
			{
				var swap = left;
				left = right;
				right = swap;
			}

			switch (left.TypeKind)
			{
				case TypeKind.Variable:
					// Occurs check: binding a variable to a composite that contains it would make
					// an infinite type.
					if (right is CompositeType && ((CompositeType)right).Contains(substitutions, left))
						return ErrorMonad.Error<Substitutions>(new TypeCheckingException("Circular type."));

					var varLeft = (TypeVariable)left;

					// The variable's constraints move to its new value and are resolved later by
					// WithConstraints. For example, a variable with constraint C bound to a named
					// type adds the pair (C, that type).
					constraints.AddRange(varLeft.Constraints.Select(c => Tuple.Create(c, right)));
					return ErrorMonad.Unit(varLeft.SetValue(substitutions, right));

				case TypeKind.Named:
					// Two named types unify only when their names are equal. A named type against
					// a composite is an error.
					if (!(right is NamedType) || ((NamedType)left).Name != ((NamedType)right).Name)
						return ErrorMonad.Error<Substitutions>(new TypeCheckingException(string.Format("Types '{0}' and '{1}' cannot be unified.", left, right)));
					return ErrorMonad.Unit(substitutions);
				case TypeKind.Composite:
					var leftComposite = (CompositeType)left;
					var rightComposite = (CompositeType)right;

					// Each composite's constraints are queued against the other composite.
					constraints.AddRange(leftComposite.Constraints.Select(c => Tuple.Create(c, right)));
					constraints.AddRange(rightComposite.Constraints.Select(c => Tuple.Create(c, left)));

					// The head members are unified before the member-count check, so a head
					// mismatch is reported ahead of a count mismatch.
					return
						SafeIntersect(substitutions, leftComposite.Members[0], rightComposite.Members[0], extraInfo, constraints).Bind(subs =>
					{
						if (leftComposite.Members.Count != rightComposite.Members.Count)
							return ErrorMonad.Error<Substitutions>(new TypeCheckingException("Parameter count mismatch."));

						// The remaining members unify left to right, each step using the
						// substitutions of the one before, and the first failure is returned as
						// is.
						for (int i = 1; i < leftComposite.Members.Count; i++)
						{
							var leftMember = leftComposite.Members[i];
							var rightMember = rightComposite.Members[i];

							var r = SafeIntersect(subs, leftMember, rightMember, extraInfo, constraints);
							if (!r.TryGetValue(out subs))
								return r;
						}

						// Origin elements are connected only when extraInfo is supplied and every
						// member unified.
						if (extraInfo != null)
						{
							if (leftComposite != null && rightComposite != null)
								JoinTypedGroups(leftComposite.OriginElement, rightComposite.OriginElement, extraInfo);
						}

						return ErrorMonad.Unit(subs);
					});
			}

			throw new NotSupportedException(string.Format("Unknown type kind: {0}.", left.TypeKind));
		}

		public static IErrorMonad<Substitutions> SafeIntersect(Substitutions substitutions, MetaType typeIn, MetaType typeOut, ExtraInfoBuilder extraInfo, List<Tuple<string, MetaType>> constraints)
		{
			return _SafeIntersect(substitutions, typeIn.Val(substitutions), typeOut.Val(substitutions), extraInfo, constraints);
		}

		/// <summary>
		/// The function fills the list while it unifies. The pairs are then resolved in collection
		/// order, each with the substitutions the previous one produced, and the result type is
		/// carried over unchanged. If the function itself fails, nothing is resolved.
		/// </summary>
		public static IErrorMonad<TypeCheckResult> WithConstraints(ITypeEnvironment typeEnvironment, Func<List<Tuple<string, MetaType>>, IErrorMonad<TypeCheckResult>> function)
		{
			var constraints = new List<Tuple<string, MetaType>>();

			return function(constraints).Bind(tcr =>
			{
				var substitutionsNew = tcr.Substitutions;

				foreach (var tuple in constraints)
				{
					// Resolved again here because later unification steps may have bound a type
					// after its pair was queued.
					var r = MetaType.ResolveConstraint(substitutionsNew, typeEnvironment, tuple.Item1, tuple.Item2.Val(substitutionsNew));
					if (!r.HasValue)
						return ErrorMonad.Error<TypeCheckResult>(r.Error);

					substitutionsNew = r.Value;
				}

				return ErrorMonad.Unit(new TypeCheckResult(substitutionsNew, tcr.Type));
			});
		}

		/// <summary>
		/// Wraps the substitutions in a TypeCheckResult with a null type only to reuse
		/// WithConstraints, then unwraps them.
		/// </summary>
		public static IErrorMonad<Substitutions> IntersectAndResolveConstraints(
			Substitutions substitutions,
			ITypeEnvironment typeEnvironment,
			MetaType typeIn, MetaType typeOut,
			ExtraInfoBuilder extraInfo)
		{
			return WithConstraints(typeEnvironment, constraints => SafeIntersect(substitutions, typeIn, typeOut, extraInfo, constraints).Select(subs => new TypeCheckResult(subs, null))).Select(tcr => tcr.Substitutions);
		}

		/// <summary>
		/// Only composites change. Variables and named types are returned as they are.
		/// </summary>
		static MetaType Independize(MetaType type, Substitutions substitutions)
		{
			switch (type.TypeKind)
			{
				case TypeKind.Variable:
					return type;
				case TypeKind.Named:
					return type;
				case TypeKind.Composite:
					return ((CompositeType)type).IndependizeComposite(substitutions);
				default:
					throw new Exception("Unknown type kind.");
			}
		}

		public MetaType Independize(Substitutions substitutions)
		{
			return Independize(this.Val(substitutions), substitutions);
		}

		/// <summary>
		/// Expects a resolved type, which the instance overload supplies. A new variable keeps the
		/// original's constraints, and the cache gives repeated variables one shared clone.
		/// </summary>
		public static MetaType Clone(Substitutions substitutions, MetaType type, CloneCache cache)
		{
			switch (type.TypeKind)
			{
				case TypeKind.Variable:
					var typeVariable = (TypeVariable)type;

					TypeVariable newTypeVariable;
					if (!cache.TypeMap.TryGetValue(typeVariable, out newTypeVariable))
						cache.TypeMap[typeVariable] = newTypeVariable = new TypeVariable(typeVariable.Constraints);

					return newTypeVariable;
				case TypeKind.Named:
					return ((NamedType)type).CloneNamed();

				case TypeKind.Composite:
					return ((CompositeType)type).CloneComposite(substitutions, cache);

				default:
					throw new Exception("Unknown type kind.");
			}
		}

		public MetaType Clone(Substitutions substitutions, CloneCache cache)
		{
			return Clone(substitutions, this.Val(substitutions), cache);
		}

		/// <summary>
		/// Dispatches on this object's own kind without resolving it through any substitutions.
		/// </summary>
		public T Switch<T>(Func<TypeVariable, T> takeVariable, Func<NamedType, T> takeNamed, Func<CompositeType, T> takeComposite)
		{
			switch (this.TypeKind)
			{
				case TypeKind.Variable:
					return takeVariable((TypeVariable)this);

				case TypeKind.Named:
					return takeNamed((NamedType)this);

				case TypeKind.Composite:
					return takeComposite((CompositeType)this);

				default:
					throw new NotSupportedException("Unexpected type kind.");
			}
		}

		public void Switch(Action<TypeVariable> takeVariable, Action<NamedType> takeNamed, Action<CompositeType> takeComposite)
		{
			this.Switch(takeVariable.MakeVoidFunc(), takeNamed.MakeVoidFunc(), takeComposite.MakeVoidFunc());
		}

		public MetaType Val(Substitutions substitutions)
		{
			return substitutions.Val(this);
		}

		/// <summary>
		/// Yields nothing when the resolved type is not a composite, and otherwise defers to the
		/// composite's own check.
		/// </summary>
		public virtual IMaybe<FunctionType> WhenFunction(Substitutions substitutions)
		{
			return
				Maybe.WhenAs<CompositeType>(this.Val(substitutions)).And(t => t.WhenFunction(substitutions));
		}

		/// <summary>
		/// varNames and constraints are shared across the recursive AsString calls, so the
		/// collected constraints are printed once as a prefix. For constraints C and D the output
		/// is "[C D] =&gt; text", and with no constraints it is just the text.
		/// </summary>
		public string ToString(Substitutions substitutions, bool includeAttributes, bool includeMemberNames)
		{
			var varNames = new Dictionary<TypeVariable, string>();
			var constraints = new HashSet<string>();

			var text = this.Val(substitutions).AsString(substitutions, varNames, includeAttributes, includeMemberNames, constraints);

			if (constraints.Count == 0)
				return text;

			return string.Format("[{0}] => {1}", string.Join(" ", constraints), text);
		}

		public string ToString(Substitutions substitutions)
		{
			return this.ToString(substitutions, includeAttributes: false, includeMemberNames: false);
		}

		/// <summary>
		/// Uses empty substitutions, so variables print unresolved.
		/// </summary>
		public override string ToString()
		{
			return this.ToString(Substitutions.Empty);
		}
	}
}
