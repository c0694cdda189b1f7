/*
 * Pattern-matching helpers that first resolve a type through the substitutions with Val and then
 * test its shape, returning a flag or a Maybe that callers can chain.
 */
using System;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
   public static class MetaTypeExtensions
   {
      public static bool IsNamed(this MetaType type, Substitutions substitutions, BuiltInTypes typeName)
      {
         return type.Val(substitutions).WhenAs<NamedType>()
            .If(named => named.IsBuiltInType(typeName))
            .HasValue;
      }

      public static IMaybe<CompositeType> WhenMonadComposite(this MetaType type, Substitutions substitutions, ITypeEnvironment typeEnvironment)
      {
         // Matches only a composite with exactly two members whose first member meets the Monad
         // constraint in the type environment; anything else yields nothing.
         return type.Val(substitutions).WhenAs<CompositeType>()
            .And(composite => (composite.Members.Count == 2 && // Monad contraint is just types tacked on.
               MetaType.CanResolveConstraint(substitutions, typeEnvironment, "Monad", composite.Members[0])).WhenTrue()
               .Select(composite));
      }

      public static IMaybe<CompositeType> WhenCompositeNamed(this MetaType type, Substitutions substitutions, BuiltInTypes builtInType)
      {
         // Matches a composite whose first member resolves to the named built-in type; an empty
         // composite yields nothing.
         return type.Val(substitutions).WhenAs<CompositeType>()
            .And(composite => composite.Members.WhenFirst()
               .And(first => first.Val(substitutions).WhenAs<NamedType>())
               .If(named => named.IsBuiltInType(builtInType))
            .Select(composite));
      }

      public static IMaybe<T> CompositeOrNamed<T>(this MetaType type, Substitutions substitutions,
         Func<string, CompositeType, IMaybe<T>> takeComposite, Func<string, IMaybe<T>> takeNamed)
      {
         // A composite headed by a named type goes to takeComposite with that name, and a bare
         // named type goes to takeNamed. An empty composite, one headed by anything else, or any
         // other kind gives Nothing.
         var value = type.Val(substitutions);
         if (value is CompositeType composite)
         {
            if (composite.Members.Count > 0
                && composite.Members[0].Val(substitutions) is NamedType named)
            {
               return takeComposite(named.Name, composite);
            }
         }
         else if (value is NamedType named)
         {
            return takeNamed(named.Name);
         }

         return Maybe.Nothing<T>();
      }
   }
}
