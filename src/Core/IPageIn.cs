/*
 * An editable target of T that also exposes the generator used to build its coded elements.
 */
using System.Collections.Immutable;
using TreeLanguage.Core.TypeChecking;
using Utilities;

namespace TreeLanguage.Core
{
    public interface IPageIn<in T> : IEditable<T>
    {
        ICodedElementGenerator Generator { get; }
    }
}
