/*
 * A type known only by its name. It matches a built-in type by comparing that name with the enum
 * member's text, and it renders as the bare name with no substitution applied.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
   public class NamedType : MetaType
   {
      #region Public fields

      public readonly string Name;
      public override TypeKind TypeKind => TypeKind.Named;

      #endregion

      #region Constructors

      public NamedType(string name)
      {
         Name = name;
      }

      #endregion

      public bool IsBuiltInType(BuiltInTypes type)
      {
         // Compares with the enum member's name, so the match is exact and case-sensitive.
         return Name == type.ToString();
      }

      public NamedType CloneNamed()
      {
         return new NamedType(Name);
      }

      public override string AsString(Substitutions substitutions,
         Dictionary<TypeVariable, string> varNames, bool includeAttributes, bool includeMemberNames, HashSet<string> constraints)
      {
         return Name.ToString();
      }
   }

   public class TypeCheckingException : Exception
   {
      public TypeCheckingException(string message) : base(message)
      { }
   }
}
