/*
 * At type initialization, collects the ToString name of every BuiltInTypes enum member into an
 * immutable set. BuiltInType builds a fresh NamedType from the same text, so built-in types and
 * names in the set match by name.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.TypeChecking;

namespace TreeLanguage.Core
{
    public static class StaticEnvironment
    {
        public static readonly ImmutableHashSet<string> BuiltInTypeNames;
        public static NamedType BuiltInType(BuiltInTypes type) => new NamedType(type.ToString());

        static StaticEnvironment()
        {
            var builder = ImmutableHashSet.CreateBuilder<string>();
            foreach (var type in (BuiltInTypes[])System.Enum.GetValues(typeof(BuiltInTypes))) {
                builder.Add(type.ToString());
            }
            BuiltInTypeNames = builder.ToImmutable();
        }
    }
}
