/*
 * A do block item that holds a term and the variable term named by Bind.
 */
using System.Collections.Immutable;
using Utilities;

namespace TreeLanguage.Core
{
    public interface ITermDoBlockItem : IDoBlockItem
    {
        ILambdaTerm Term { get; }
        IVariableTerm Bind { get; }
    }
}
