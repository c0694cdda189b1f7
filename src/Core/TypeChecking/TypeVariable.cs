/*
 * A type variable that carries constraints. New bindings produce new Substitutions instead of
 * changing the variable. When rendered, it gets a short letter name from a map shared across one
 * rendering.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace TreeLanguage.Core.TypeChecking
{
   public class TypeVariable : ConstrainedType
   {
      #region Public fields

      public override TypeKind TypeKind => TypeKind.Variable;

      #endregion

      #region Private fields
      private static ulong StaticVarGlobalID;
      private readonly ulong VarGlobalID;

      #endregion

      #region Constructors

      public TypeVariable(IImmutableSet<string> constraints) : base(constraints)
      {
         // Each construction takes the next value of a static counter: the first variable gets 1,
         // the second 2.
         StaticVarGlobalID++;
         VarGlobalID = StaticVarGlobalID;
      }

      public TypeVariable(IEnumerable<string> constraints)
         : this(constraints.ToImmutableHashSet())
      { }

      public TypeVariable() :
         this(ImmutableHashSet.Create<string>())
      { }

      #endregion

      #region Public methods

      public Substitutions AddConstraint(Substitutions substitutions, string constraint)
      {
         // Constraints can't be added in place, so this variable is bound to a fresh variable
         // holding the extended set.
         return SetValue(substitutions, new TypeVariable(Constraints.Add(constraint)));
      }

      public Substitutions SetValue(Substitutions substitutions, MetaType value)
      {
         if (value == null)
            throw new System.ArgumentNullException(nameof(value));
         return new Substitutions(substitutions.Dictionary.SetItem(this, value), substitutions.Composites);
      }

      protected override string GetString(Substitutions substitutions,
         Dictionary<TypeVariable, string> varNames, bool includeAttributes, bool includeMemberNames, HashSet<string> constraints)
      {
         if (!varNames.TryGetValue(this, out var varName))
         {
            // Letters follow the order of first appearance in this map: the first variable seen is
            // "a", the second "b".
            varNames[this] = varName = ((char)('a' + varNames.Count)).ToString();
         }
         return varName;
      }
      #endregion
   }
}
