/*
 * Base for types that carry a set of constraint names such as "Monad" and report them while being
 * rendered to text.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace TreeLanguage.Core.TypeChecking
{
   public abstract class ConstrainedType : MetaType
   {
      #region Public fields

      public readonly IImmutableSet<string> Constraints;

      #endregion

      #region Constructors

      public ConstrainedType(IImmutableSet<string> constraints)
      {
         Constraints = constraints;
      }

      #endregion

      #region Public methods

      protected abstract string GetString(Substitutions substitutions,
         Dictionary<TypeVariable, string> varNames, bool includeAttributes, bool includeMemberNames, HashSet<string> constraints);

      public override string AsString(Substitutions substitutions,
         Dictionary<TypeVariable, string> varNames, bool includeAttributes, bool includeMemberNames, HashSet<string> constraints)
      {
         var text = GetString(substitutions, varNames, includeAttributes, includeMemberNames, constraints);
         foreach (var constraint in Constraints)
         {
            // Each constraint goes into the caller's shared set as the constraint name plus this
            // type's text, so constraint "Monad" on text "a" adds "Monad a"; the returned text
            // leaves them out.
            constraints.Add(constraint + " " + text);
         }
         return text;
      }

      #endregion
   }
}
