/*
 * Models a type as an ordered list of member types, where the factories put a built-in type tag
 * first and its arguments after it. For example, a function is stored as (FUNC (PARAMETERS
 * args...) result) and a list as (LIST item). The clone and independize methods rebuild the
 * members but keep the same origin element and constraints. Function detection is passed to
 * FunctionType.FromComposite. String rendering tries a struct form first, then a function form,
 * and otherwise falls back to the raw member list.
 */
using System;
using Utilities;
using TreeLanguage.Core.LambdaEnvironment;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;

namespace TreeLanguage.Core.TypeChecking
{
	public class CompositeType : ConstrainedType
	{
		public override TypeKind TypeKind => TypeKind.Composite;

		readonly ICountable<MetaType> _Members;
		public ICompositeOriginElement OriginElement => _OriginElement;
		public ICountable<MetaType> Members => _Members;

		readonly ICompositeOriginElement _OriginElement;

		public CompositeType(ICountable<MetaType> members, ICompositeOriginElement origin, IImmutableSet<string> constraints)
			: base(constraints)
		{
			_Members = members;
			_OriginElement = origin;
		}

		public CompositeType(ICountable<MetaType> members, ICompositeOriginElement origin)
			: this(members, origin, ImmutableHashSet.Create<string>())
		{
		}

		/// <summary>
		/// Clones every member through the same substitutions and cache. Shared variables therefore
		/// stay shared across members, while the origin and constraint set are passed on unchanged.
		/// </summary>
		public MetaType CloneComposite(Substitutions substitutions, CloneCache cache)
		{
			return new CompositeType(Members.SelectEager(type => type.Clone(substitutions, cache)), OriginElement, this.Constraints);
		}

		public MetaType IndependizeComposite(Substitutions substitutions)
		{
			return new CompositeType(Members.SelectEager(type => type.Independize(substitutions)), OriginElement, this.Constraints);
		}

		/// <summary>
		/// Resolves both sides through the substitutions and searches recursively through nested
		/// composites. For example, (FUNC (PARAMETERS a) b) contains a, because the PARAMETERS
		/// member is itself a composite holding a.
		/// </summary>
		public bool Contains(Substitutions substitutions, MetaType type)
		{
			return Members.Any(subType =>
					subType.Val(substitutions).Equals(type.Val(substitutions))
					|| (subType.Val(substitutions) is CompositeType && ((CompositeType)subType.Val(substitutions)).Contains(substitutions, type.Val(substitutions))));
		}

		public override IMaybe<FunctionType> WhenFunction(Substitutions substitutions)
		{
			return FunctionType.FromComposite(substitutions, this);
		}

		/// <summary>
		/// Builds (PARAMETERS m1 m2 ...). With no members, the result holds only the PARAMETERS
		/// tag.
		/// </summary>
		public static CompositeType Parameters(IEnumerable<MetaType> members, ICompositeOriginElement element)
		{
			var list = new List<MetaType> { StaticEnvironment.BuiltInType(BuiltInTypes.PARAMETERS) };
			list.AddRange(members);

			ExtraInfoHelper.AddToExtraInfo(null, element);

			return new CompositeType(list.AsCountable(), element);
		}

		/// <summary>
		/// Builds three members: the FUNC tag, a nested Parameters composite that carries
		/// parametersResponsible as its origin, and the result type. The outer composite gets its
		/// own fresh Function origin.
		/// </summary>
		public static CompositeType Function(IEnumerable<MetaType> argMembers, MetaType resType, ICompositeOriginElement parametersResponsible)
		{
			var list = new List<MetaType>();
			list.Add(StaticEnvironment.BuiltInType(BuiltInTypes.FUNC));
			list.Add(Parameters(argMembers, parametersResponsible));
			list.Add(resType);

			var origin = ExplicitOrigin.Function("Function");

			ExtraInfoHelper.AddToExtraInfo(null, origin);

			return new CompositeType(list.AsCountable(), origin);
		}

		public static CompositeType Function(IEnumerable<FunctionArgument> argMembers, MetaType resType)
		{
			// Each argument name is wrapped as present, so the parameter origin records one name
			// per argument, in argument order.
			var parametersResponsible = ExplicitOrigin.ExplicitParameterized(ParameterizedElement.MakeNames(argMembers.Select(a => Maybe.Just(a.Name))));

			return Function(argMembers.Select(a => a.Type), resType, parametersResponsible);
		}

		public static CompositeType Function(MetaType argMember, MetaType resType, string justification)
		{
			// Single-argument shortcut whose origin carries only the given justification text.
			var origin = new ExplicitOrigin(justification, 1);

			return Function(new MetaType[] { argMember }, resType, origin);
		}

		/// <summary>
		/// Like Function but with no result member: (STRUCT (PARAMETERS ...)).
		/// </summary>
		public static CompositeType Struct(IEnumerable<MetaType> argMembers, ICompositeOriginElement paramsOrigin)
		{
			var list = new List<MetaType>();
			list.Add(StaticEnvironment.BuiltInType(BuiltInTypes.STRUCT));
			list.Add(Parameters(argMembers, paramsOrigin));

			var origin = ExplicitOrigin.Struct("Struct");

			ExtraInfoHelper.AddToExtraInfo(null, origin);

			return new CompositeType(list.AsCountable(), origin);
		}

		/// <summary>
		/// Produces exactly two members, the tag and the item type. Sequence, Array, Tree and Stree
		/// all route through here.
		/// </summary>
		public static CompositeType SingleItem(BuiltInTypes typeName, MetaType itemType, ICompositeOriginElement origin)
		{
			ExtraInfoHelper.AddToExtraInfo(null, origin);

			return new CompositeType(Countable.Units<MetaType>(StaticEnvironment.BuiltInType(typeName), itemType), origin);
		}

		public static CompositeType Sequence(MetaType itemType, ICompositeOriginElement origin)
		{
			return SingleItem(BuiltInTypes.SEQUENCE, itemType, origin);
		}

		public static CompositeType Array(MetaType itemType, ICompositeOriginElement origin)
		{
			return SingleItem(BuiltInTypes.LIST, itemType, origin);
		}

		public static CompositeType Tree(MetaType itemType, ICompositeOriginElement origin)
		{
			return SingleItem(BuiltInTypes.VALUETREE, itemType, origin);
		}

		/// <summary>
		/// Tree uses the VALUETREE tag and Stree uses the TREE tag.
		/// </summary>
		public static CompositeType Stree(MetaType itemType, ICompositeOriginElement origin)
		{
			return SingleItem(BuiltInTypes.TREE, itemType, origin);
		}

		/// <summary>
		/// Renders a struct as "{ params }" and a function as "(params -&gt; result)". Anything
		/// else becomes "(m1 m2 ...)" with each member resolved first, so a list of int prints as
		/// "(List int)"-style output.
		/// </summary>
		protected override string GetString(Substitutions substitutions, Dictionary<TypeVariable, string> varNames, bool includeAttributes, bool includeMemberNames, HashSet<string> constraints)
		{
			return

				StructType.FromComposite(substitutions, this).Select(strType =>
				{
					var parameters = strType.Parameters.AsString(substitutions, varNames, includeAttributes, includeMemberNames, constraints);
					return "{ " + parameters + " }";
				}).Or(() =>
				this.WhenFunction(substitutions).Select(funcType =>
				{
					var parameters = funcType.Parameters.AsString(substitutions, varNames, includeAttributes, includeMemberNames, constraints);
					var result = funcType.ResultType.Val(substitutions).AsString(substitutions, varNames, includeAttributes, includeMemberNames, constraints);
					return "(" + parameters + " -> " + result + ")";
				}))
				.Else(()
					=> string.Format("({0})", string.Join(" ", this.Members.SelectLazy(type => type.Val(substitutions).AsString(substitutions, varNames, includeAttributes, includeMemberNames, constraints)))));
		}
	}
}
