/*
 * What type checking reads about the program: global items, classes, type names and
 * implementations in immutable collections, together with extra term info and a flag for ignoring
 * constraint errors.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.LambdaEnvironment;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITypeEnvironment
    {
        bool IgnoreConstraintErrors { get; }
        IExtraInfo ExtraInfo { get; }
        ImmutableDictionary<string, GlobalItem> GlobalItems { get; }
        ImmutableDictionary<string, GlobalClass> Classes { get; }
        ImmutableHashSet<string> TypeNames { get; }
        Implementations Implementations { get; }
    }
}
