/*
 * A type that carries only a name, reports itself as the Named kind, and prints as that name.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace TreeLanguage.Core.TypeChecking
{
    public class TempNamedType : MetaType
    {
        public readonly String Name;

        public override TypeKind TypeKind
        {
            get { return TypeKind.Named; }
        }

        public TempNamedType(String name)
            : base()
        {
            this.Name = name;
        }

        public override String AsString(
            Substitutions substitutions,
            Dictionary<TypeVariable, String> varNames,
            Boolean includeAttributes,
            Boolean includeMemberNames,
            HashSet<String> constraints)
        {
            // Substitutions, variable names, flags and constraints are all ignored, so the output
            // is always the bare name.
            return Name;
        }
    }
}
