/*
 * Holds the type of one element while it is type-checked, in two phases.
 * DefineAndIgnoreConstraints types the term and records class constraints in PendingConstraints
 * without checking them. ResolveConstraints later checks each recorded constraint against a type
 * environment and updates Substitutions. ContainedType stays null until typing succeeds, and until
 * then GenerateInstanceFor hands out the bare TypeVariable. After that, each instance is a fresh
 * clone of the resolved type, and the pending constraints are copied into the requesting target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using Void = Utilities.Void;

namespace TreeLanguage.Core.TypeChecking
{
	public abstract class PseudoGlobalType : IGlobalType
	{
		/// <summary>
		/// The type of the element that is being type checked.
		/// </summary>
		public MetaType ContainedType { get; private set; }

		/// <summary>
		/// The attributes of the element.
		/// </summary>
		public AttributeSet Attributes { get; private set; }

		/// <summary>
		/// True once ContainedType is set, either by the constructor or by a successful
		/// SetContainedType.
		/// </summary>
		public bool IsClosed => (ContainedType != null);

		/// <summary>
		/// The type variable of the contained type.
		/// </summary>
		protected readonly TypeVariable TypeVariable = new TypeVariable();

		/// <summary>
		/// The constraints that need to be resolved.
		/// </summary>
		protected readonly List<Tuple<string, MetaType>> PendingConstraints = new List<Tuple<string, MetaType>>();

		/// <summary>
		/// The type substitutions relative to this global type.
		/// </summary>
		public abstract Substitutions Substitutions { get; protected set; }

		protected PseudoGlobalType(MetaType containedType, AttributeSet attributes)
		{
			ContainedType = containedType;
			Attributes = attributes ?? throw new ArgumentNullException(nameof(attributes));
		}

		private IErrorMonad<Void> SetContainedType(Substitutions substitutions, MetaType type, LambdaEnvironment.ExtraInfoBuilder extraInfo)
		{
			// Unifies the placeholder TypeVariable with the computed type. Any instance already
			// handed out as the bare variable then resolves to this type through the new
			// substitutions. ContainedType and Substitutions change only if the intersection
			// succeeds.
			return MetaType.SafeIntersect(substitutions, TypeVariable, type, extraInfo, PendingConstraints).Bind(subs =>
			{
				ContainedType = type;
				Substitutions = subs;
				return ErrorMonad.VoidValue();
			});
		}

		public void DefineAndIgnoreConstraints(ILambdaTerm term, IMaybe<ClosedType> givenType, IDoubleScope<IGlobalType, MetaType> context,
			LambdaEnvironment.ExtraInfoBuilder extraInfo, IMaybe<CastInfo> castInfo)
		{
			// With a given type, Attributes are taken from it and the term is checked against a
			// fresh instance of it. Without one, the type is inferred freely.
			givenType.Select(gt =>
			{
				Attributes = gt.Attributes;
				return TypeChecker.GetTermTypeNoConstraints(this, term, gt.GenerateInstance(), PendingConstraints, context, extraInfo, castInfo);
			}).Else(() =>
			{
				return TypeChecker.GetTermTypeNoConstraints(this, term, PendingConstraints, context, extraInfo, castInfo);
			}).Bind(tcr =>
			{
				return SetContainedType(tcr.Substitutions, tcr.Type, extraInfo);
			}).Assert();
		}

		public void ResolveConstraints(ITypeEnvironment typeEnvironment)
		{
			foreach (var constraint in PendingConstraints)
			{
				// The constraint's type is read through Val, so bindings made by earlier
				// constraints in this loop are applied. The first failure throws and leaves those
				// earlier updates in place.
				var result = MetaType.ResolveConstraint(Substitutions, typeEnvironment,
					constraint.Item1, constraint.Item2.Val(Substitutions));

				if (result.HasValue) Substitutions = result.Value;
				else throw result.Error;
			}
		}

		public void DefineAndResolveConstraints(ILambdaTerm term, IMaybe<ClosedType> givenType,
			IDoubleScope<IGlobalType, MetaType> context, LambdaEnvironment.ExtraInfoBuilder extraInfo,
			IMaybe<CastInfo> castInfo, ITypeEnvironment typeEnvironment)
		{
			DefineAndIgnoreConstraints(term, givenType, context, extraInfo, castInfo);
			
			ResolveConstraints(typeEnvironment);
		}

		public virtual MetaType GenerateInstanceFor(PseudoGlobalType target)
		{
			MetaType type;
			if (ContainedType != null)
			{
				// One cache is shared by the type and every constraint, so a variable that appears
				// in more than one of them is cloned to the same fresh variable.
				var cache = new CloneCache();

				type = MetaType.Clone(Substitutions, ContainedType.Val(Substitutions), cache);
				foreach (var constraint in PendingConstraints)
				{
					var clonedConstraint = Tuple.Create(constraint.Item1,
						MetaType.Clone(Substitutions, constraint.Item2.Val(Substitutions), cache));
					target.PendingConstraints.Add(clonedConstraint);
				}
			}
			else type = TypeVariable;

			return type;
		}

		public override string ToString()
		{
			// Prints the type with the substitutions applied rather than the raw type variables.
			if (ContainedType != null) return ContainedType.Independize(Substitutions).ToString();
			else return base.ToString();
		}
	}
}
