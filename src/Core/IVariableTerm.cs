/*
 * A variable reference whose full name is either a GlobalName or a plain string, along with its
 * short name and a global flag.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IVariableTerm : ILambdaTerm
    {
        IUnion<GlobalName, string> FullName { get; }
        string Name { get; }
        bool IsGlobal { get; }
    }
}
