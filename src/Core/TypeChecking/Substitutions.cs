/*
 * An immutable store of type-variable bindings plus extra constraints attached to composite types
 * by structure. Val follows a variable's chain of bindings to its end. For a composite, it also
 * adds every constraint registered for a structurally equal composite. AddCompositeConstraint
 * returns a new instance, so earlier instances stay valid.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace TreeLanguage.Core.TypeChecking
{
	public class Substitutions
	{
		public static readonly Substitutions Empty =
			new Substitutions(ImmutableDictionary.Create<TypeVariable, MetaType>(), ImmutableList.Create<(CompositeType, string)>());

		public readonly IImmutableDictionary<TypeVariable, MetaType> Dictionary;

		/// <summary>
		/// Pairs are matched by structure, not by reference, and the same composite may appear with
		/// several constraints.
		/// </summary>
		public readonly IImmutableList<(CompositeType composite, string constraint)> Composites; 

		public Substitutions(IImmutableDictionary<TypeVariable, MetaType> dictionary,
			IImmutableList<(CompositeType, string)> composites)
		{
			Dictionary = dictionary;
			Composites = composites;
		}

		bool CompositeEquals(CompositeType a, CompositeType b)
		{
			if (a == null) return b == null;

			// Members are compared pairwise after resolving each one through TypeVal. Variables
			// are compared by identity, named types by name whether NamedType or TempNamedType,
			// and composites recursively. Constraints on the composites themselves are never
			// compared.
			if (a.Members.Count != b.Members.Count) return false;

			for (var i = 0; i < a.Members.Count; i++)
			{
				var ma = TypeVal(a.Members[i]);
				var mb = TypeVal(b.Members[i]);

				if (ma.TypeKind != mb.TypeKind) return false;
				switch (ma.TypeKind)
				{
					case TypeKind.Variable:
						if (ma != mb) return false;
						break;
					case TypeKind.Named:
						var na = (ma as NamedType)?.Name ?? ((TempNamedType)ma).Name;
						var nb = (mb as NamedType)?.Name ?? ((TempNamedType)mb).Name;

						if (na != nb) return false;
						break;
					case TypeKind.Composite:
						var ia = (CompositeType)ma;
						var ib = (CompositeType)mb;

						if (!CompositeEquals(ia, ib)) return false;
						break;
					default:
						throw new Exception("Unexpected type kind.");
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the value of a type variable based on the substitutions.
		/// </summary>
		MetaType TypeVal(TypeVariable variable)
		{
			// Walks the chain of bindings. For example, if a is bound to b and b to a named type,
			// the result is that named type. The walk stops at the first unbound variable or
			// non-variable type.
			MetaType current = variable;
			while (true)
			{
				var val = (current as TypeVariable);
				if (val != null && Dictionary.TryGetValue(val, out var type))
				{
					current = type;
				}
				else break;
			}
			
			return current;
		}

		MetaType TypeVal(MetaType type)
		{
			var variable = (type as TypeVariable);
			if (variable != null) return TypeVal(variable);
			else return type;
		}

		/// <summary>
		/// Only the top level is resolved; a composite's members are kept as they are.
		/// </summary>
		public MetaType Val(MetaType type)
		{
			var untyped = TypeVal(type);
			
			var compType = (untyped as CompositeType);
			if (compType != null)
			{
				var constraints = new List<string>();
				constraints.AddRange(compType.Constraints);
				
				foreach (var pair in Composites)
				{
					var composite = pair.composite;
					var constraint = pair.constraint;
					
					if (CompositeEquals(composite, compType))
					{
						constraints.Add(constraint);
					}
				}

				// Merges the type's own constraints with the matched ones into a set, so a
				// constraint registered twice appears once. Members and origin element are kept.
				untyped = new CompositeType(compType.Members, compType.OriginElement, constraints.ToImmutableHashSet());
			}
			
			return untyped;
		}

		public Substitutions AddCompositeConstraint(CompositeType type, string constraint)
		{
			return new Substitutions(Dictionary, Composites.Add((type, constraint)));
		}

		/// <summary>
		/// True when the type already equals its resolved form. That holds for an unbound variable
		/// and for any named type. It holds for a composite whose constraints already equal those
		/// that Val would attach.
		/// </summary>
		public bool IsValue(MetaType type)
		{
			switch (type.TypeKind)
			{
				case TypeKind.Variable:
					return type == Val(type);
				case TypeKind.Named:
					return true;
				case TypeKind.Composite:
					var innerType = (CompositeType) type;
					var valType = (CompositeType) Val(type);
					return innerType.Constraints.SetEquals(valType.Constraints);
				default:
					throw new Exception("Unknown type kind.");
			}
		}
	}
}
